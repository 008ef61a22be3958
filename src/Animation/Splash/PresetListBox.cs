namespace Animation.Splash;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

/// <summary>
/// A list whose user picks go through <see cref="cSelection_s"/> before the selection changes; the
/// handler may refuse them. <see cref="Select"/> selects from code without asking it.
/// </summary>
public class PresetListBox : ListBox
{
    public static readonly DependencyProperty cSelection_sProperty = DependencyProperty.Register(nameof(cSelection_s), typeof(Selectionneur), typeof(PresetListBox), new PropertyMetadata(new SelectionHandlerBase()));

    public Selectionneur cSelection_s
    {
        get => (Selectionneur) GetValue(cSelection_sProperty);
        set => SetValue(cSelection_sProperty, value);
    }

    public void Select(object item) => SelectedItem = item;

    public object GetSelectedItem() => SelectedItem;

    protected override DependencyObject GetContainerForItemOverride() => new Item();

    /// <summary>
    /// Keys would select without asking cSelection_s, so the list leaves them alone.
    /// </summary>
    protected override void OnKeyDown(KeyEventArgs e)
    {
    }

    /// <summary>
    /// A click anywhere in the item, in a control inside it too, hands the item to the list's
    /// cSelection_s instead of selecting it. The pick is taken on the way down and the click is
    /// left unhandled, so the inner controls still get it.
    /// </summary>
    sealed class Item : ListBoxItem
    {
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e) => Pick();

        protected override void OnPreviewMouseRightButtonDown(MouseButtonEventArgs e) => Pick();

        // ListBoxItem would select on its own here.
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
        }

        protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
        {
        }

        void Pick()
        {
            if (ItemsControlFromItemContainer(this) is PresetListBox list)
                list.cSelection_s.Selectionne(list, list.ItemContainerGenerator.ItemFromContainer(this));
        }
    }

    public interface Selectionneur
    {
        void Selectionne(PresetListBox w, object? data);
    }

    public class SelectionHandlerBase : Selectionneur
    {
        public virtual void Selectionne(PresetListBox w, object? data) => w.Select(data);
    }
}
