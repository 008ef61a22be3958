/*
 * Drives a batch-processing window: the constructor reads a Parametrage, wires the custom chrome
 * and the animated icons, and picks the starting preset. Assigning a preset rebuilds the whole
 * pipeline: a progress tracker, an output tracker, one CoreWorker per parallel slot with a
 * SourceInfoControl row each, and an InputQueue whose callbacks start and stop the animations.
 * Dropped files go to that queue, and a fresh rebuild runs first when the queue is idle and empty.
 * Progress changes are coalesced through a Debouncer into the title and status texts, and closing
 * is refused while work is running.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;

using Animation.Splash;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace net.obrenor.ParaLine
{
    public partial class MainWindow: Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Recreated on every preset assignment, so progress starts from zero for each rebuilt
        /// pipeline; its callback only asks the debouncer for a refresh.
        /// </summary>
        ProgressTracker _TotalBytes_tb;

        Preset _bPreset_p;
        InputQueue _bEntrant_e;
        /// <summary>
        /// One worker per parallel slot, rebuilt by the preset setter; Kill_Click walks whichever
        /// array is current.
        /// </summary>
        CoreWorker[] _Cores_a;
        ExtensionTracker _bSortant_s;
        
        /// <summary>
        /// Coalesces refresh requests and runs RefreshProgress through the window's Dispatcher.
        /// </summary>
        readonly Debouncer _cRefresh_df;

        /// <summary>
        /// These transform instances are attached as RenderTransform in the constructor, and every
        /// animation targets them, so they must remain the same objects.
        /// </summary>
        readonly RotateTransform
            _cRotationEngrenage_rt= new RotateTransform();
        readonly ScaleTransform
            _cScaleFleche_st= new ScaleTransform(),
            _cScale_rt= new ScaleTransform();
        readonly TranslateTransform
            _cDeplace_tt= new TranslateTransform();

        readonly Parametrage _cParametrage_p;

        readonly SelectionHandler
            _cSelection_s= new SelectionHandler();
        
        /// <summary>
        /// Incremented by each Message call and compared after its delay, so only the newest
        /// message clears the text; being a Byte it wraps after 255.
        /// </summary>
        Byte _MessageIdx_u8;
        /// <summary>
        /// True passes a null target folder to the InputQueue; false passes the custom folder text,
        /// read only when the queue is built.
        /// </summary>
        bool _ModeMemeRepertoire_b= true;
        /// <summary>
        /// When set, OnClosing lets the window close even while the queue is busy.
        /// </summary>
        public bool
            cEnErreur_b= false;
        
        
        //----------------------------------------------------------------------------------------
        public MainWindow(Parametrage ùparams_p)
        {
            _cParametrage_p
                = ùparams_p;
            
            Title
                = ùparams_p.cTitreAppli_s;
            
            // Must exist before the preset is assigned below, because the tracker's callback
            // created there calls RequestRun on it.
            _cRefresh_df
                = new Debouncer(
                      Dispatcher
                    , RefreshProgress);
                
            // Needs to run before the named elements are touched below, including _cores_g, which
            // the preset setter fills.
            InitializeComponent();
            
            // The handler is given the custom title-bar elements; no reference to it is kept here.
            new WindowChromeHandler(this, _deplacer, _minimiser, _maximiser, _fermer);
            // Appends the entry assembly's version to the text already set in XAML.
            _Version_tb.Text
                += System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString();
            _Engrenage.RenderTransform
                = _cRotationEngrenage_rt;
            _Fleche.RenderTransform
                = _cScaleFleche_st;
            _Croix.RenderTransform
                = _cScale_rt;
            _deplacer.RenderTransform
                = _cDeplace_tt;

            // Lets XAML bindings reach cEntrant_e, cSortant_s and the other public properties of
            // this window.
            DataContext
                = this;

            if(ùparams_p.cFrontEndLink_pfe== null)
                _homePage_tb.Visibility
                    = Visibility.Collapsed;
                
            // Runs before any preset is assigned, so the first InputQueue already receives this
            // folder instead of same-folder mode.
            if(ùparams_p.cRepertoireCible_s.Length> 0)
            {
                _TargetFolderName.Text
                    = ùparams_p.cRepertoireCible_s;
                     
                _choixRepertoire_ls.Select(_CustomFolder_dp);
                _ModeMemeRepertoire_b
                    = false;
            }

            // Each preset flagged as default is assigned in turn and fully rebuilds the pipeline;
            // if several are flagged, the last one wins.
            if(ùparams_p.cPresets_a.Length> 1)
            {
                _presets_lb.ItemsSource
                    = ùparams_p.cPresets_a;

                Boolean dÉjàIndiquéParDefaut_b= false;
                foreach(Preset P_p in ùparams_p.cPresets_a)
                {
                    if(P_p.cParDefaut_b)
                    {
                        dÉjàIndiquéParDefaut_b= true;

                        cPreset_pp
                            = P_p;
                            
                        _presets_lb.Select(P_p);
                    }
                }

                // No preset flagged as default: the first one is used.
                if(! dÉjàIndiquéParDefaut_b)
                    cPreset_pp
                        = ùparams_p.cPresets_a[0];
            }
            else
            {
                // With a single preset the list is hidden; an empty preset array makes the
                // indexing below throw IndexOutOfRangeException.
                _presets_lb.Visibility
                    = Visibility.Collapsed;
                cPreset_pp
                    = ùparams_p.cPresets_a[0];
            }
        }
        //----------------------------------------------------------------------------------------
        Preset cPreset_pp
        {
            get
            {
                return(_bPreset_p);
            }
            
            // Order matters: the output tracker needs the new progress tracker, the workers need
            // _bSortant_s, and the queue needs both the workers and the tracker.
            set
            {
                _bPreset_p
                    = value;

                _TotalBytes_tb
                    = new ProgressTracker(
                          () =>
                          {
                              _cRefresh_df.RequestRun();
                          });

                // Goes through the property so that bindings are notified of the new tracker.
                cSortant_s
                    = new ExtensionTracker(
                          value.cExtensionsSortie_sd
                        , Dispatcher
                        , _TotalBytes_tb);

                // A single worker is used when the level is 1 or only one CPU exists; its label is
                // the processor count plus "/", e.g. "8/" on 8 CPUs.
                if(  (value.cParallelisationLevel_s32== 1)
                   ||(Environment.ProcessorCount== 1)
                  )
                    _Cores_a= new[]
                    {
                        new CoreWorker(
                              Environment.ProcessorCount.ToString(NumberFormatInfo.InvariantInfo)+ "/"
                            , _bSortant_s
                            , Dispatcher)
                    };
                else  
                {
                    // Level 0 means automatic: with 8 CPUs this gives workers "Auto-1" to
                    // "Auto-8"; level 3 gives "Core-1" to "Core-3".
                    Int32 nCores_s32= value.cParallelisationLevel_s32;
                        
                    String sCore_s;
                    if(nCores_s32== 0)
                    {
                        nCores_s32
                            = Environment.ProcessorCount;
                            
                        sCore_s
                            = "Auto-";
                    }
                    else sCore_s= "Core-";
                        
                    _Cores_a= new CoreWorker[nCores_s32];
                
                    // Labels are numbered from 1, array slots from 0.
                    for(Int32 iCore_s32= 1; iCore_s32<= nCores_s32; iCore_s32++)
                    {
                        _Cores_a[iCore_s32- 1]
                            = new CoreWorker(
                                  sCore_s+ iCore_s32.ToString(
                                      NumberFormatInfo.InvariantInfo)
                                , _bSortant_s
                                , Dispatcher);
                    }
                }
 
                // The layout is one star row, then an Auto row and a star row per worker, e.g. two
                // workers give rows star, worker 1, star, worker 2, star; the equal star rows
                // space the workers evenly.
                _cores_g.RowDefinitions.Clear();
                _cores_g.RowDefinitions.Add(
                    new RowDefinition { Height= new GridLength(1.0, GridUnitType.Star) });
                    
                _cores_g.Children.Clear();

                // Starts at -1 so the first increment places the first control in row 1, then rows
                // 3, 5 and so on.
                Int32 iRow_s32= -1;
                foreach(CoreWorker C_i in _Cores_a)
                {
                    _cores_g.RowDefinitions.Add(
                        new RowDefinition { Height= GridLength.Auto});
                    _cores_g.RowDefinitions.Add(
                        new RowDefinition { Height= new GridLength(1.0, GridUnitType.Star) });

                    iRow_s32+= 2;

                    SourceInfoControl CTrav_i= new SourceInfoControl
                    {
                        DataContext= C_i
                    };
                        
                    _cores_g.Children.Add(CTrav_i);
                    Grid.SetColumn(CTrav_i, 0);
                    Grid.SetRow(CTrav_i, iRow_s32);
                }

                // Built last, once the workers and the tracker exist; the target folder is
                // captured now, so later mode or folder changes apply only at the next rebuild.
                cEntrant_e
                    = new InputQueue(
                          _Cores_a
                        , Dispatcher
                        , value
                        ,(ùScanEnCours_b)=>
                          {
                              // While scanning, the cross pulses between scale 1.0 and 0.739; the
                              // same animation drives X and Y so it stays uniform, and passing
                              // null afterwards removes it and restores the base scale.
                              if(ùScanEnCours_b)
                              {
                                  DoubleAnimation HCroixAnim_dba= new DoubleAnimation(
                                        1.0
                                      , 0.739
                                      , new Duration(
                                          TimeSpan.FromSeconds(0.739)))
                                  {
                                      RepeatBehavior= RepeatBehavior.Forever,
                                      AutoReverse= true,
                                      EasingFunction= new CircleEase()
                                  };
                                      
                                _cScale_rt.BeginAnimation(System.Windows.Media.ScaleTransform.ScaleXProperty,
                                    HCroixAnim_dba);
                                _cScale_rt.BeginAnimation(System.Windows.Media.ScaleTransform.ScaleYProperty,
                                    HCroixAnim_dba);
                              }
                              else
                              {
                                  _cScale_rt.BeginAnimation(System.Windows.Media.ScaleTransform.ScaleXProperty,
                                      null);
                                  _cScale_rt.BeginAnimation(System.Windows.Media.ScaleTransform.ScaleYProperty,
                                      null);
                              }
                          },
                         (ùTravailEnCours_b)=>
                          {
                              // While working, the gear turns once every 6 seconds and the Kill
                              // button shows; at the end the rotation stops, Kill is hidden but
                              // keeps its layout space, and the arrow flips once via ScaleX 1 to 0
                              // and back.
                              if(ùTravailEnCours_b)
                              {
                                  _cRotationEngrenage_rt.BeginAnimation(
                                        RotateTransform.AngleProperty
                                      , new DoubleAnimation(
                                            0.0
                                          , 360.0
                                          , new Duration(
                                              TimeSpan.FromSeconds(6.0)))
                                      {
                                          RepeatBehavior= RepeatBehavior.Forever
                                      });
                                      
                                _Kill.Visibility
                                    = Visibility.Visible;
                            }
                            else
                            {
                                _cRotationEngrenage_rt.BeginAnimation(
                                      RotateTransform.AngleProperty
                                    , null);
                                  
                                _Kill.Visibility
                                    = Visibility.Hidden;
                                   
                                _cScaleFleche_st.BeginAnimation(
                                      System.Windows.Media.ScaleTransform.ScaleXProperty
                                    , new DoubleAnimation(
                                          1.0
                                        , 0.0
                                        , new Duration(
                                            TimeSpan.FromSeconds(0.739)))
                                    {
                                          AutoReverse= true,
                                          EasingFunction= new SineEase {EasingMode= System.Windows.Media.Animation.EasingMode.EaseInOut }
                                      }
                                );
                            }
                        },
                        _TotalBytes_tb
                      , _ModeMemeRepertoire_b? null: _TargetFolderName.Text);
            }
        }
        //----------------------------------------------------------------------------------------

        void RefreshProgress()
        {
            // E.g. 512 of 2048 bytes done gives 100*512/2048 = 25, shown as "25 % "; a zero total
            // shows " - " and avoids dividing by zero.
            string progress;
            long totalLong = _TotalBytes_tb.GetTotalBytes();
            if(totalLong > 0)
            {
                progress = ((byte)Math.Round((100f * _TotalBytes_tb.GetDoneBytes()) / totalLong)) + " % ";
            }
            else
            {
                progress = " - ";
            }
            // The percentage prefixes the application title, so progress is visible from the
            // taskbar.
            Title = progress + cParametrage_p.cTitreAppli_s;

            _Completed.Text = progress + StringTable.wa(103530378);
            // The remaining time is formatted by the DurationConverter with no target type,
            // parameter or culture.
            etaText.Text = StringTable.wa(103530394)
                + ConverterHost<DurationConverter>.ValueConverter.Convert(_TotalBytes_tb.GetTimeLeft(), null, null, null).ToString();
        }

        /// <summary>
        /// Returns a new selector on each read, tied to this window so it can look up the templates
        /// among its resources.
        /// </summary>
        public DataTemplateSelector cExeTemplateSelector_dts
        {
            get
            {
                return(new ItemTemplateSelector(this));
            }
        }
        
        /// <summary>
        /// The setter is private and only the preset setter assigns it; the notification lets
        /// bindings follow the rebuilt queue.
        /// </summary>
        public InputQueue cEntrant_e
        {
            get
            {
                return(_bEntrant_e);
            }
            
            private set
            {
                _bEntrant_e
                    = value;

                // The string passed must match the property name for bindings to pick up the
                // change.
                PropertyNotifier.RaiseViaEventField(this, "cEntrant_e");
            }
        }

        public ExtensionTracker cSortant_s
        {
            get
            {
                return(_bSortant_s);
            }
            
            private set
            {
                _bSortant_s
                    = value;

                PropertyNotifier.RaiseViaEventField(this, "cSortant_s");
            }
        }

        public Parametrage cParametrage_p
        {
            get
            {
                return(_cParametrage_p);
            }
        }
        
        /// <summary>
        /// Only tries when a logo path is set; the bitmap is loaded from a relative URI and used
        /// both as the window icon and as the logo image. An IOException is swallowed, and any
        /// other exception reaches the awaiting caller.
        /// </summary>
        async public Task ChargeLogoAsync()
        {
            try
            {
                if(cParametrage_p.cLogoPng_s is { Length: > 0 })
                {
                    if(await WriteableBitmapExtensions.LoadBitmapAsync(new Uri(cParametrage_p.cLogoPng_s, UriKind.Relative))
                       is var WMI_wmi)
                    {
                        Icon
                            = WMI_wmi;
                        _logo_i.Source
                            = WMI_wmi;
                    }
                }
            }
            catch(IOException)
            {
                // N'a pas été chargé... peut-être mis à jour pendant le fonctionnement.
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// Ignores anything other than a file drop; an idle, empty queue is first rebuilt by
        /// assigning the preset to itself, which also resets the progress tracker and the worker
        /// rows.
        /// </summary>
        void onDrop(object sender, DragEventArgs e)
        {
            if(e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                if(  (cEntrant_e.cCount_s32<= 0)
                   &&(! cEntrant_e.IsBusy) )
                {
                    // Relance l'initialisation pour rendre les modifications actives
                    // sans relancer l'application.
                    cPreset_pp
                        = cPreset_pp;
                }

                // A FileDropException is reported to the user and then shuts the whole application
                // down.
                try
                {
                    cEntrant_e.AddPaths((string[]) e.Data.GetData(DataFormats.FileDrop));
                }
                catch(FileDropException erreur_e)
                {
                    MessageBox.Show(erreur_e.Message);
                    
                    Application.Current.Shutdown();
                }
            }
        }

        /// <summary>
        /// Closing is cancelled only when no error was flagged and an existing queue reports work
        /// in progress.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            if(  (! cEnErreur_b       )
               &&(  cEntrant_e    != null)
               &&(  cEntrant_e.IsBusy))
            {
                e.Cancel
                    = true;

                Message("Veuillez attendre fin du traitement avant la fermeture.");
            }

            base.OnClosing(e);
        }

        /// <summary>
        /// The text slides in from 11 pixels to the left with a bounce over 0.39 s and is cleared
        /// after 9.3 s. E.g. message A gets index 1 and message B, shown 3 s later, gets 2; when
        /// A's delay ends the counter reads 2, so B's text stays.
        /// </summary>
        async void Message(String ùMessage_s)
        {
            Byte MessageIdx_u8= ++_MessageIdx_u8;

            _deplacer.Text
                = ùMessage_s;
            _cDeplace_tt.BeginAnimation(
                  TranslateTransform.XProperty
                , new DoubleAnimation(
                      -11.0
                    , 0.0
                    , new Duration(
                        TimeSpan.FromSeconds(0.39)))
                {
                      EasingFunction= new BounceEase {EasingMode= System.Windows.Media.Animation.EasingMode.EaseOut}
                });
    
            await Task.Delay(9300);

            if(_MessageIdx_u8== MessageIdx_u8)
                _deplacer.Text
                    = String.Empty;
        }

        /// <summary>
        /// Delegates to the current queue, which is replaced at each preset rebuild.
        /// </summary>
        private void purge_Click(Object sender, RoutedEventArgs e)
        {
            _bEntrant_e.Purge();
        }

        /// <summary>
        /// Shows the restart notice and opens the settings file through the shell's default handler
        /// for its type.
        /// </summary>
        public void _EditXml_Click(Object sender, RoutedEventArgs e)
        {
            _RestartApp_tb.Visibility
                = Visibility.Visible;

            System.Diagnostics.Process.Start(
                new ProcessStartInfo(App.GetSettingsFilePath()) { UseShellExecute= true });
        }

        /// <summary>
        /// The returned task is not awaited, so the handler returns at once.
        /// </summary>
        void showSkipped_Click(Object sender, RoutedEventArgs e)
        {
            _bSortant_s.ExportReportAsync();
        }

        /// <summary>
        /// Asks every worker of the current array to stop.
        /// </summary>
        void Kill_Click(Object sender, RoutedEventArgs e)
        {
            foreach(CoreWorker C_i in _Cores_a)
                C_i.Kill();
        }

        public PresetListBox.Selectionneur cSelection_s
        {
            get
            {
                return(_cSelection_s);
            }
        }
        
        /// <summary>
        /// Reaches the window through Application.Current.MainWindow and refuses any change while
        /// the queue is busy. A selected Preset rebuilds the pipeline; any other item sets
        /// same-folder mode, true for a TextBlock and false otherwise, and that mode reaches the
        /// queue only at its next rebuild.
        /// </summary>
        sealed class SelectionHandler: PresetListBox.SelectionHandlerBase
        {
            public override void Selectionne(PresetListBox ùWdgt_w, Object? ùDonnée_o)
            {
                MainWindow Fenêtre_f= (MainWindow) Application.Current.MainWindow;
                
                if(Fenêtre_f.cEntrant_e.IsBusy)
                    Fenêtre_f.Message("Travail en cours, impossible pour le moment.");
                else
                {
                    base.Selectionne(ùWdgt_w, ùDonnée_o);

                    if(ùWdgt_w.GetSelectedItem() is Preset)
                        Fenêtre_f.cPreset_pp
                            = (Preset) ùWdgt_w.GetSelectedItem();
                    else Fenêtre_f._ModeMemeRepertoire_b
                        =  ùWdgt_w.GetSelectedItem() is TextBlock;
                }
            }
        }
    
        /// <summary>
        /// The folder text changes only when the dialog returns OK, and it reaches the queue only
        /// when the queue is next rebuilt.
        /// </summary>
        void TargetFolderBrowse_Click(object sender, RoutedEventArgs e)
        {
            using(System.Windows.Forms.FolderBrowserDialog FBdlg_fbd= new System.Windows.Forms.FolderBrowserDialog())
            {
                if(FBdlg_fbd.ShowDialog()== System.Windows.Forms.DialogResult.OK)
                {
                    _TargetFolderName.Text
                        = FBdlg_fbd.SelectedPath;
                }
            }
        }

        /// <summary>
        /// Picks one of four resource templates from whether Title and cUrl_s are non-empty: both
        /// gives "hlwc", title only "hlc", URL only "hlw" and neither "hl". Items that are not a
        /// CommandLineTool make the cast throw InvalidCastException.
        /// </summary>
        sealed class ItemTemplateSelector: DataTemplateSelector
        {
            public readonly MainWindow Owner;

            public ItemTemplateSelector(MainWindow ùgfgoParent_gfgo)
            {
                Owner
                    = ùgfgoParent_gfgo;
            }

            public override DataTemplate
              SelectTemplate(Object ùData_o, DependencyObject ùContainer_do)
            {
                CommandLineTool Donnée_b= (CommandLineTool) ùData_o;

                if(Donnée_b.Title.Length> 0)
                {
                    if(Donnée_b.cUrl_s.Length> 0)
                        return((DataTemplate)  Owner.FindResource("hlwc"));
                    else
                        return((DataTemplate)  Owner.FindResource("hlc"));
                }
                else
                {
                    if(Donnée_b.cUrl_s.Length> 0)
                        return((DataTemplate)  Owner.FindResource("hlw"));
                    else
                        return((DataTemplate)  Owner.FindResource("hl"));
                }
            }
        }
    }
}
