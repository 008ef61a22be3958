// THROWAWAY scaffold for issue 5: replaced by the real code, then deleted.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Animation.Splash
{
	public class PresetListBox : ListBox
	{
		public void ccm(object item) { throw null; }
		public object cck() { throw null; }
		public interface Selectionneur { }
		public class SelectionHandlerBase : Selectionneur
		{
			public virtual void Selectionne(PresetListBox w, object? data) { throw null; }
		}
	}

	public abstract class ConverterBase<T> : IValueConverter
	{
		public abstract object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture);
		public virtual object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) { throw null; }
	}

	public abstract class ConverterHost<T> : ConverterBase<T>
	{
		public static IValueConverter ValueConverter => throw null;
	}
}

public class WindowChromeHandler
{
	public WindowChromeHandler(Window window, TextBlock drag, Button minimize, Button maximize, Button close) { throw null; }
}

public sealed partial class CommandLineTool
{
	public string cNameAndComment_s => throw null;
}
