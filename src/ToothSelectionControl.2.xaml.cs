/*
 * Implements a WPF user control that shows an upper and a lower jaw of tooth controls, stacked or
 * side by side, with a generated colour legend, and relays the jaws' mouse, selection and
 * connector events to its own subscribers. The constructor wires the jaw events to private
 * handlers, which update shared state: the selected tooth, the merged SelectedTeeth list, click
 * locks between the jaws and a per-key count of colour keys in use. Those counts and the
 * registered legend entries drive DoUpdateLegend. It rebuilds LegendItems and runs again after
 * loading and after layout, display-mode and colour changes, or is deferred while a render
 * suppressor is held. Layout and the tooth-label outline thickness come from a required size,
 * taken from the arch descriptor or from fallback constants.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using WPFToothSelectionControlv2.Utils;
using WPFToothSelectionControlv2.Utils.ImageProcessing;
using WPFToothSelectionControlv2.Utils.Copy;
using System.Windows.Threading;
using dorlaNia;

namespace WPFToothSelectionControlv2
{
    /// <summary>
    /// ToothSelectionControl
    /// The user control for showing the teeth and their selection state
    /// </summary>
    public partial class ToothSelectionControl : UserControl, System.IDisposable
    {
        /// <summary>
        /// Identifies the dependency property of SelectionMode
        /// </summary>
        public static readonly System.Windows.DependencyProperty SelectionModeProperty =
                                                DependencyProperty.Register("SelectionMode", typeof(SelectionType),
                                                typeof(ToothSelectionControl), new UIPropertyMetadata(SelectionType.Normal,
                                                new PropertyChangedCallback(SelectionModeChangedCallback)));
        /// <summary>
        /// Identifies the dependency property of MultipleSelect
        /// </summary>
        public static readonly System.Windows.DependencyProperty MultipleSelectProperty =
                                                DependencyProperty.Register("MultipleSelect", typeof(bool), typeof(ToothSelectionControl),
                                                new FrameworkPropertyMetadata(false, new PropertyChangedCallback(MultipleSelectChangedChangedCallback)));
        /// <summary>
        /// Identifies the dependency property of SelectedTooth
        /// </summary>
        [Browsable(false)]
        public static readonly System.Windows.DependencyProperty SelectedToothProperty =
                                                DependencyProperty.Register("SelectedTooth", typeof(int),
                                                typeof(ToothSelectionControl), new UIPropertyMetadata(0));

        /// <summary>
        /// Identifies the dependency property of ConnectorsEnabledProperty
        /// </summary>
        public static readonly System.Windows.DependencyProperty ConnectorsEnabledProperty =
                                        DependencyProperty.Register("ConnectorsEnabled", typeof(bool),
                                        typeof(ToothSelectionControl), new UIPropertyMetadata(true,
                                        new PropertyChangedCallback(ConnectorsEnabledChangedCallback)));
        /// <summary>
        /// Identifies the dependency property of DisplayModeProperty
        /// </summary>
        public static readonly System.Windows.DependencyProperty DisplayModeProperty =
          DependencyProperty.Register("DisplayMode", typeof(JawDisplayMode), typeof(ToothSelectionControl),
          new PropertyMetadata(OnDisplayModeChanged));

        /// <summary>
        /// Identifies the dependency property of JawAlignmentType
        /// </summary>
        public static readonly System.Windows.DependencyProperty JawAlignmentTypeProperty =
            DependencyProperty.Register("JawAlignment", typeof(JawAlignmentType), typeof(ToothSelectionControl),
            new PropertyMetadata(OnJawAlignmentTypeChanged));

        public static readonly Brush DEFAULT_BRUSH_FOR_TOOTH_LABEL =
                                                    new SolidColorBrush(System.Windows.Media.Colors.White);

        /// <summary>
        /// List of legend items
        /// </summary>
        private ObservableCollection<LegendItem> _legendItems = new ObservableCollection<LegendItem>();


        /// <summary>
        /// Border thickness of the legend item marker
        /// </summary>
        private double _legendBorderThickness = 2.0;

        /// <summary>
        /// Color of legend item text
        /// </summary>
        private Color _legendTextColor;

        /// <summary>
        /// Color of legend border
        /// </summary>
        private Color _legendBorderColor;

        /// <summary>
        /// Border thickness of the legend text
        /// </summary>
        private double _legendTextBorderThickness;

        /// <summary>
        /// if true all legends will be disclosed or only used ones
        /// </summary>
        private bool _showUsedLegends;

        /// <summary>
        /// Flattened list of selected tooth ids from both jaws, rebuilt in place by
        /// OnSelectedTeethChanged and exposed through SelectedTeeth, so anyone observing it gets
        /// its collection-change notifications.
        /// </summary>
        private ObservableCollection<int> _selectedTeeth = new ObservableCollection<int>();
        /// <summary>
        /// Subscriber lists behind the public events below; each jaw handler invokes its list only
        /// when it is non-null, so raising an event with no subscribers does nothing.
        /// </summary>
        private ToothClickedHandler tcEventHandler;
        private ToothHoverHandler thEventHandler;
        private ToothMouseDownHandler tdEventHandler;
        private ToothMouseUpHandler ruEventHandler;
        private ConnectorClickedHandler ccEventHandler;

        /// <summary>
        /// Starts as false, so the viewbox uses Stretch.Fill until ProportionalResclale is
        /// assigned.
        /// </summary>
        private bool _proportionalRescale;

        /// <summary>
        /// Default thickness of the border around the tooth numbers
        /// </summary>
        private static int defaultToothNumberBorderThickness = 12;

        private int nonscaledToothNumberBorderThickness = defaultToothNumberBorderThickness;

        /// <summary>
        /// Unscaled outline thickness. AjustToothNumberBorderThickness always scales from this
        /// value rather than from the jaws' current thickness, so repeated resizes do not compound
        /// the scale factor.
        /// </summary>
        private int _toothNumberBorderThickness = defaultToothNumberBorderThickness;

        private DentalConfig.DentalNotation _notation;
        /// <summary>
        /// The same font family is passed to the legend renderer for measuring and to every
        /// LegendItem for drawing.
        /// </summary>
        private FontFamily fontFamily = new FontFamily(@"./#Roboto");

        /// <summary>
        /// Registry of legend key to colour. ClearLegend replaces it wholesale, DoUpdateLegend
        /// builds items from it, and ToothColorKeyChangedListener looks up highlight colours in it.
        /// </summary>
        private Legend.Legend _legend;

        private RenderTargetBitmap _lastLegendImage;

        /// <summary>
        /// Set by DoUpdateLegend when it is skipped because a render suppressor is held; the last
        /// RenderSuppressor to be disposed checks it and reruns the legend update.
        /// </summary>
        private bool _RenderUpdateRequired = false;

        /// <summary>
        /// Number of usages per color key
        /// </summary>
        private Dictionary<string, int> _usedColorKeys = new Dictionary<string, int>();

        /// <summary>
        /// Constructor for ToothSelectionControl user control
        /// </summary>
        public ToothSelectionControl()
        {
            // Must come first: every jaw, viewbox and legend container reference used below is
            // created by the XAML loaded here.
            InitializeComponent();
            // The descriptor's offset is nullable, and GetValueOrDefault supplies 150 when it is
            // unset.
            BitmapFilter.SetDefaultOffset(ArchDescriptorProvider.GetInstance().ToothColorOffset.GetValueOrDefault(150));
            // Teeth whose colour key has no legend entry are highlighted in this colour by
            // ToothColorKeyChangedListener.
            ColorForUnknownKey = System.Windows.Media.Colors.Magenta;

            // The control acts as the binding source for the XAML content inside the viewbox.
            this.viewbox.DataContext = this;
            // By default each colour-key change rebuilds the legend immediately; a caller can turn
            // this off and call UpdateLegend once after a batch of changes.
            UpdateLegendOnColorChange = true;

            // Initially the selection of multiple teeth is not allowed to select multiple teeth on both
            // jaws at time. Therefore both click events are connected
            _upperJaw.ToothClicked += new ToothClickedHandler(OnToothClicked);
            _lowerJaw.ToothClicked += new ToothClickedHandler(OnToothClicked);
            // Both jaws share each handler, so subscribers to this control receive events from
            // either jaw through one path.
            _upperJaw.ConnectorClicked += new ConnectorClickedHandler(OnConnectorClicked);
            _lowerJaw.ConnectorClicked += new ConnectorClickedHandler(OnConnectorClicked);
            // A tooth release in either jaw lifts the click lock that lockJaw sets in
            // single-select mode.
            _upperJaw.ToothReleased += new ToothReleasedHandler(ToothReleaseNotifier);
            _lowerJaw.ToothReleased += new ToothReleasedHandler(ToothReleaseNotifier);

            // Hover, mouse-down and mouse-up are forwarded to subscribers without changing any
            // state here.
            _upperJaw.ToothHover += new ToothHoverHandler(OnToothHover);
            _lowerJaw.ToothHover += new ToothHoverHandler(OnToothHover);
            _upperJaw.ToothMouseDown += new ToothMouseDownHandler(OnToothMouseDown);
            _lowerJaw.ToothMouseDown += new ToothMouseDownHandler(OnToothMouseDown);
            _upperJaw.ToothMouseUp += new ToothMouseUpHandler(OnToothMouseUp);
            _lowerJaw.ToothMouseUp += new ToothMouseUpHandler(OnToothMouseUp);
            // Any selection change in either jaw rebuilds the merged SelectedTeeth list.
            _upperJaw.SelectedTeethChanged += OnSelectedTeethChanged;
            _lowerJaw.SelectedTeethChanged += OnSelectedTeethChanged;

            // The legend is created before the colour-key listeners are attached below, because
            // ToothColorKeyChangedListener reads its colour table.
            _legend = new Legend.Legend();
            // The text colour is read from XAML resources or configuration under the LegendColors
            // group, and the setter pushes it into any existing items.
            this.LegendTextColor = DentalConfig.ConfigBase.ColorParams.GetColorWPFFromXamlOrConfig("LegendColors", "LegendTextStroke");

            // Assigned through the property, so both jaws are also switched to FDI notation.
            DentalNotation = DentalConfig.DentalNotation.FDI;

            // From here on, every colour-key change of a tooth updates _usedColorKeys and that
            // tooth's highlight colour.
            _upperJaw.ToothColorKeyChanged += new ToothColorKeyChangedHandler(ToothColorKeyChangedListener);
            _lowerJaw.ToothColorKeyChanged += new ToothColorKeyChangedHandler(ToothColorKeyChangedListener);

            // initialiy ToothNumberBorderThickness was set to zero in _upperJaw and _lowerJaw (to "avoid" the flicker)
            // this is why the ToothSelectionControl needs to cache this values
            _toothNumberBorderThickness = _upperJaw.ToothNumberBorderThickness;

            // _proportionalRescale is still false at this point, so the viewbox starts with
            // Stretch.Fill.
            UpdateViewBoxStrechMode(ProportionalResclale);
            // Layout and legend work has to wait for loading, because DoUpdateLegend returns early
            // while IsLoaded is false or the legend container has no width yet.
            Loaded += ToothSelectionControl_Loaded;

            // read some project specific color settings
            ArchDescription descr = ArchDescriptorProvider.GetInstance();
            // Jaw Control Attributes

            if (descr.ToothLabelFontSize != 0)
            {
                // A font size of 0 means none is configured, and the jaws then keep their own
                // label size.
                LabelFontSize = descr.ToothLabelFontSize;
            }

            if (descr.ToothLabelOutlineThickness >= 0)
            {
                // A negative value keeps the thickness read from the jaws above; zero or more
                // replaces both the cached base value and the jaws' values through the property.
                ToothNumberBorderThickness = descr.ToothLabelOutlineThickness;
            }

            // White and Black are only the by-ref starting values. The jaws' label brushes are
            // replaced only when TryGetColorFromXamlOrConfig returns true; otherwise the jaws keep
            // their own brushes.
            System.Windows.Media.Color sbcc = Colors.White;
            if (DentalConfig.ConfigBase.ColorParams.TryGetColorFromXamlOrConfig("ToothNumberLabelOutlineBrush", ref sbcc))
            {
                _upperJaw.ToothLabelBorderBrush = new SolidColorBrush(sbcc);
                _lowerJaw.ToothLabelBorderBrush = new SolidColorBrush(sbcc);
            }

            sbcc = Colors.Black;
            if (DentalConfig.ConfigBase.ColorParams.TryGetColorFromXamlOrConfig("ToothNumberLabelInnerBrush", ref sbcc))
            {
                _upperJaw.ToothLabelBrush = new SolidColorBrush(sbcc);
                _lowerJaw.ToothLabelBrush = new SolidColorBrush(sbcc);
            }

            // The default metadata value of IsInDesignModeProperty is true only inside a visual
            // designer; there the jaws and legend are hidden and a fixed background is painted
            // instead.
            if ((bool)DesignerProperties.IsInDesignModeProperty.GetMetadata(typeof(DependencyObject)).DefaultValue)
            {
                _upperJaw.Visibility = Visibility.Hidden;
                _lowerJaw.Visibility = Visibility.Hidden;
                legendContainer.Visibility = Visibility.Hidden;
                Background = new SolidColorBrush(Color.FromArgb(0xFF, 0x47, 0x3A, 0x6d));
            }
        }

        /// <summary>
        /// Event occurs after the left mouse button has been pressed.
        /// </summary>
        public event ToothClickedHandler ToothClicked
        {
            // Subscribers are stored in tcEventHandler, which OnToothClicked invokes after it has
            // updated SelectedTooth.
            add { tcEventHandler += value; }
            remove { tcEventHandler -= value; }
        }

        /// <summary>
        /// Event occurs on mouse hover over a tooth
        /// </summary>
        public event ToothHoverHandler ToothHover
        {
            // Stored in thEventHandler and invoked by OnToothHover for hovers in either jaw.
            add { thEventHandler += value; }
            remove { thEventHandler -= value; }
        }


        /// <summary>
        /// Event occurs after the left mouse button has been pressed.
        /// </summary>

        public event ToothMouseDownHandler ToothMouseDown
        {
            // Stored in tdEventHandler; OnToothMouseDown forwards the jaw's
            // ToothMouseButtonEventArgs unchanged.
            add { tdEventHandler += value; }
            remove { tdEventHandler -= value; }
        }


        /// <summary>
        /// Event occurs after the left mouse button has been released.
        /// </summary>
        public event ToothMouseUpHandler ToothMouseUp
        {
            // Stored in ruEventHandler; OnToothMouseUp forwards the jaw's arguments unchanged.
            add { ruEventHandler += value; }
            remove { ruEventHandler -= value; }
        }

        /// <summary>
        /// Event occurs after left mouse button pressed over a connector control.
        /// </summary>
        public event ConnectorClickedHandler ConnectorClicked
        {
            // Stored in ccEventHandler; OnConnectorClicked forwards the jaw's ConnectorEventArgs
            // unchanged.
            add { ccEventHandler += value; }
            remove { ccEventHandler -= value; }
        }

        /// <summary>
        /// Gets or sets the border thickness of the legend marker
        /// </summary>
        public double LegendBorderThickness
        {
            get { return _legendBorderThickness; }
            set
            {
                // An equal value returns at once. A new value is pushed into every current item,
                // and DoUpdateLegend also uses it for the items it creates later.
                if (_legendBorderThickness == value)
                {
                    return;
                }
                _legendBorderThickness = value;
                if (this.LegendItems != null)
                {
                    foreach (LegendItem item in LegendItems)
                    {
                        // A uniform Thickness is built from the single double, so all four sides
                        // of each marker border match.
                        item.MarkerBorderThickness = new Thickness(_legendBorderThickness);
                    }
                }
            }
        }
        /// <summary>
        /// Color to show if the assigned color key is not known by the legend
        /// </summary>
        public Color ColorForUnknownKey { get; set; }

        /// <summary>
        /// Gets or sets the foreground color of the legend item text
        /// </summary>
        public Color LegendTextColor
        {
            get { return _legendTextColor; }
            set
            {
                // An unchanged colour returns before touching any item. Otherwise each item gets a
                // new brush, and DoUpdateLegend uses the colour for items it builds later.
                if (_legendTextColor == value)
                {
                    return;
                }
                _legendTextColor = value;
                if (this.LegendItems != null)
                {
                    foreach (LegendItem item in LegendItems)
                    {
                        item.TextForeground = new SolidColorBrush(_legendTextColor);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the border color of the legend item text
        /// </summary>
        public Color LegendBorderColor
        {
            get { return _legendBorderColor; }
            set
            {
                // Applies to the items in LegendItems at this moment; an equal value returns
                // early.
                if (_legendBorderColor == value)
                {
                    return;
                }
                _legendBorderColor = value;
                if (LegendItems != null)
                {
                    foreach (LegendItem item in LegendItems)
                    {
                        item.MarkerBorderBrush = new SolidColorBrush(_legendBorderColor);
                    }
                }
            }
        }



        /// <summary>
        /// Gets or sets the border thickness of the legend item text
        /// </summary>
        public double LegendTextBorderThickness
        {
            get { return _legendTextBorderThickness; }
            set
            {
                // There is no equality check here: every assignment rewrites TextStrokeThickness
                // on each current item.
                _legendTextBorderThickness = value;
                if (LegendItems != null)
                {
                    foreach (LegendItem item in LegendItems)
                    {
                        item.TextStrokeThickness = _legendTextBorderThickness;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the list of legend items to show
        /// </summary>
        public ObservableCollection<LegendItem> LegendItems
        {
            get { return _legendItems; }
            // DoUpdateLegend always goes through this property, so a replacement collection is
            // where later rebuilds put their items. It must not be null when a rebuild runs,
            // because Clear is called on it without a check.
            set { _legendItems = value; }
        }

        /// <summary>
        /// Rebuilds the merged list from scratch, upper ids first and then lower ids. After each
        /// jaw's ids are appended, one entry equal to 0, the first found, is removed; Remove does
        /// nothing when there is none. Example: upper [11, 0] and lower [31] give [11, 0], then
        /// [11], then [11, 31].
        /// </summary>
        private void OnSelectedTeethChanged(object sender, EventArgs e)
        {
            // Clear raises one Reset notification, followed by one Add notification per appended
            // id.
            _selectedTeeth.Clear();
            _upperJaw.SelectedTeeth.ForEach(item => _selectedTeeth.Add(item));
            _selectedTeeth.Remove(0);
            _lowerJaw.SelectedTeeth.ForEach(item => _selectedTeeth.Add(item));
            _selectedTeeth.Remove(0);
        }

        /// <summary>
        /// Runs the layout, legend sizing and legend rebuild that could not complete before
        /// loading; DoUpdateLegend needs both IsLoaded and a legend width set by
        /// UpdateLegendSizingAndPosition.
        /// </summary>
        private void ToothSelectionControl_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateComponentLayout(JawAlignment);
            UpdateLegendSizingAndPosition(JawAlignment, DisplayMode);
            DoUpdateLegend();
        }

        /// <summary>
        /// Trigger event with parameter data if tooth selected
        /// </summary>
        /// <param name="e">Event parameter with tooth related data</param>
        private void OnToothMouseDown(ToothMouseButtonEventArgs e)
        {
            if (tdEventHandler != null)
                tdEventHandler(e);
        }

        /// <summary>
        /// Trigger event with parameter data if tooth selected
        /// </summary>
        /// <param name="e">Event parameter with tooth related data</param>
        private void OnToothMouseUp(ToothMouseButtonEventArgs e)
        {
            if (ruEventHandler != null)
                ruEventHandler(e);
        }

        /// <summary>
        /// Gets or sets the algorithm mode which deals with clicking/dragging
        /// </summary>
        public SelectionType SelectionMode
        {
            get { return (SelectionType)GetValue(SelectionModeProperty); }
            set { SetValue(SelectionModeProperty, value); }
        }

        /// <summary>
        /// Sets SelectedTooth back to 0 and then gives both jaws the same selection mode, so the
        /// two jaws always run the same click and drag behaviour.
        /// </summary>
        private static void SelectionModeChangedCallback(DependencyObject depObject, DependencyPropertyChangedEventArgs args)
        {
            ToothSelectionControl tsCtrl = (ToothSelectionControl)depObject;
            if (tsCtrl != null)
            {
                SelectionType selectionType = (SelectionType)args.NewValue;
                tsCtrl.SelectedTooth = 0;
                tsCtrl._upperJaw.SelectionMode = selectionType;
                tsCtrl._lowerJaw.SelectionMode = selectionType;
            }
        }

        /// <summary>
        /// Gets or sets the value of multiple select switch
        /// </summary>
        [Browsable(true)]
        [Description("Allows to select multiple teeth at time")]
        public bool MultipleSelect
        {
            get { return (bool)GetValue(MultipleSelectProperty); }
            set { SetValue(MultipleSelectProperty, value); }
        }

        /// <summary>
        /// Besides switching both jaws to the new multi-select state, this re-enables clicks on
        /// both jaws, which clears any one-jaw lock left by lockJaw, and resets SelectedTooth to 0.
        /// </summary>
        private static void MultipleSelectChangedChangedCallback(DependencyObject depObject, DependencyPropertyChangedEventArgs args)
        {
            ToothSelectionControl tsCtrl = (ToothSelectionControl)depObject;
            if (tsCtrl != null)
            {
                bool multipleSelect = (bool)args.NewValue;
                tsCtrl.SelectedTooth = 0;
                tsCtrl._upperJaw.MultiSelect = multipleSelect;
                tsCtrl._lowerJaw.MultiSelect = multipleSelect;
                tsCtrl._upperJaw.ClickAllowed = true;
                tsCtrl._lowerJaw.ClickAllowed = true;
            }
        }

        /// <summary>
        /// Gets or sets the selected single tooth
        /// </summary>
        public int SelectedTooth
        {
            // Written only by OnToothClicked and reset to 0 by the mode callbacks; the private
            // setter lets outside code read the value but not write it.
            get { return (int)GetValue(SelectedToothProperty); }
            private set { SetValue(SelectedToothProperty, value); }
        }

        /// <summary>
        /// Gets or sets the the state of summary connectors (false - disabled / true - enabled)
        /// </summary>
        public bool ConnectorsEnabled
        {
            get { return (bool)GetValue(ConnectorsEnabledProperty); }
            set { SetValue(ConnectorsEnabledProperty, value); }
        }

        /// <summary>
        /// The default is true, and WPF calls this callback only when the value changes. False
        /// hides the connector on every tooth and true shows them again; the connectors' selection
        /// state is left as it is.
        /// </summary>
        private static void ConnectorsEnabledChangedCallback(DependencyObject depObject, DependencyPropertyChangedEventArgs args)
        {
            ToothSelectionControl tsCtrl = (ToothSelectionControl)depObject;
            if ((bool)args.NewValue)
            {
                tsCtrl.ShowAllConnectors();
            }
            else
            {
                tsCtrl.HideAllConnectors();
            }
        }

        /// <summary>
        /// List of connected teeth
        /// </summary>
        public ObservableCollection<int> SelectedTeeth
        {
            // The same instance for the control's whole life, refilled in place, so a handler
            // attached once keeps seeing updates.
            get { return _selectedTeeth; }
        }

        /// <summary>
        /// Index accessor for setting and getting the color and selection state of a tooth
        /// </summary>
        /// <param name="s">Index of tooth to operate with</param>
        /// <returns>Object of type ToothControl</returns>
        public ToothControl this[string s]
        {
            // Ids starting with '1' or '2' go to the upper jaw; every other id, including an empty
            // or unknown one, is passed to the lower jaw. A null id throws from StartsWith.
            get
            {
                if (s.StartsWith("1") || s.StartsWith("2"))
                    return _upperJaw[s];
                else
                    return _lowerJaw[s];
            }
        }

        /// <summary>
        /// Calculates the middle point of a tooth related to the
        /// current size of the overall control. So this point can
        /// be used to calculate position of possible highlight elements
        /// </summary>
        /// <param name="toothId">Id of tooth to calculate around</param>
        /// <returns>Point object which describes middle point of the tooth</returns>
        public Point GetMiddlePointOfTooth(string toothId)
        {
            double widthFactor = 1.0;
            double heightFactor = 1.0;
            double accWidth = this.ActualWidth;
            double accHeight = this.ActualHeight;

            // The control knows it size after loading it into application.
            // Changes by UI designer don't refresh the actual values.
            // Therefore we need to calculte the point based on requiered sizes.
            widthFactor = accWidth / RequieredWidth;
            // Example: with ActualWidth 1092.5 and RequieredWidth 2185, widthFactor is 0.5, so a
            // tooth middle at X 400 in jaw coordinates becomes 200 plus the jaw's X offset in the
            // viewbox.
            heightFactor = accHeight / RequieredHeight;

            AbstractJaw jaw = null;
            if (toothId.StartsWith("1") || toothId.StartsWith("2"))
            {
                jaw = _upperJaw;
            }
            else if (toothId.StartsWith("3") || toothId.StartsWith("4"))
            {
                jaw = _lowerJaw;
            }
            else
            {
                // Ids not starting with '1' to '4' return the origin (0, 0) instead of raising an
                // error.
                return new Point();
            }

            // Now calculate the refernece point of the tooth.
            // This depends on the jaw den tooth contains to.
            Point offsetPoint = jaw.TranslatePoint(new Point(0.0, 0.0), viewbox);
            double jawOffsetx = offsetPoint.X;
            double jawOffsety = offsetPoint.Y;

            // The jaw returns the middle point in its own coordinates; only that point is scaled,
            // and the jaw's offset is added unscaled.
            Point referencePoint = jaw.GetMiddlePointOfTooth(toothId);
            referencePoint.X = referencePoint.X * widthFactor + jawOffsetx;
            // Tooth positions are relative to their jaw, so Y, like X, adds the translated jaw offset.
            referencePoint.Y = referencePoint.Y * heightFactor + jawOffsety;
            return referencePoint;
        }

        /// <summary>
        /// Gets or sets whether all legend entries or only the used ones are shown in the legend component
        /// </summary>
        public bool ShowUnusedLegends
        {
            get
            {
                return _showUsedLegends;
            }

            set
            {
                // Backed by _showUsedLegends: true lists every registered entry, false only
                // entries whose key some tooth carries. Every assignment rebuilds the legend, even
                // when the value is unchanged.
                _showUsedLegends = value;
                DoUpdateLegend();
            }
        }

        /// <summary>
        /// Gets the whether legend shows any legend entry
        /// </summary>
        public bool AnyLegendEntryToShow
        {
            // True whenever at least one colour key is in use; with none it falls back to
            // ShowUnusedLegends. RequieredWidth uses it to decide whether a horizontal layout
            // reserves a legend column.
            get
            {
                if (_usedColorKeys.Count <= 0)
                {
                    return this.ShowUnusedLegends;
                }
                return true;
            }
        }

        /// <summary>
        /// Gets or sets whether to display the upper, lower or both jaws. Use "Upper", "Lower" and "Both" as possible values
        /// </summary>
        public JawDisplayMode DisplayMode
        {
            get { return (JawDisplayMode)GetValue(DisplayModeProperty); }
            set { SetValue(DisplayModeProperty, value); }
        }

        private static void OnDisplayModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ToothSelectionControl instance = d as ToothSelectionControl;
            if (instance != null)
            {
                instance.AdjustDisplayModeRelatedData((JawDisplayMode)e.NewValue);
            }
        }

        /// <summary>
        /// Uses Collapsed rather than Hidden, so a jaw that is not shown takes no space in the
        /// grid. An unknown value changes no visibility, but the legend is still resized and
        /// rebuilt.
        /// </summary>
        private void AdjustDisplayModeRelatedData(JawDisplayMode value)
        {
            switch (value)
            {
                case JawDisplayMode.Both:
                    this._upperJaw.Visibility = Visibility.Visible;
                    this._lowerJaw.Visibility = Visibility.Visible;
                    break;

                case JawDisplayMode.Lower:
                    this._upperJaw.Visibility = Visibility.Collapsed;
                    this._lowerJaw.Visibility = Visibility.Visible;
                    break;

                case JawDisplayMode.Upper:
                    this._upperJaw.Visibility = Visibility.Visible;
                    this._lowerJaw.Visibility = Visibility.Collapsed;
                    break;

                default:
                    break;
            }

            // The legend bounds depend on which jaws are visible, so they are recomputed before
            // the legend is rebuilt inside them.
            UpdateLegendSizingAndPosition(JawAlignment, value);
            DoUpdateLegend();
        }

        /// <summary>
        /// Gets or sets whether to align upper and lower jaw vertical or horizontal.
        /// </summary>
        public JawAlignmentType JawAlignment
        {
            get { return (JawAlignmentType)GetValue(JawAlignmentTypeProperty); }
            set { SetValue(JawAlignmentTypeProperty, value); }
        }

        private static void OnJawAlignmentTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ToothSelectionControl instance = d as ToothSelectionControl;
            if (instance != null)
            {
                instance.AdjustAlignmentTypeRelatedData((JawAlignmentType)e.NewValue);
            }
        }

        private void AdjustAlignmentTypeRelatedData(JawAlignmentType type)
        {
            // The grid is rebuilt first, then the legend bounds are set, and finally the legend
            // content is measured against those bounds.
            UpdateComponentLayout(type);
            UpdateLegendSizingAndPosition(type, DisplayMode);
            DoUpdateLegend();
        }

        /// <summary>
        /// Gets or sets whether to rescale content vertical/horizontal proportional or not
        /// </summary>
        public bool ProportionalResclale
        {
            get { return _proportionalRescale; }
            set
            {
                _proportionalRescale = value;
                UpdateViewBoxStrechMode(this._proportionalRescale);
            }
        }

        private void UpdateViewBoxStrechMode(bool contentShouldScaleProportional)
        {
            // Uniform keeps the content's aspect ratio and may leave empty margins; Fill stretches
            // each axis to the control independently.
            viewbox.Stretch = (contentShouldScaleProportional ? System.Windows.Media.Stretch.Uniform : System.Windows.Media.Stretch.Fill);
        }

        public double LabelFontSize
        {
            get
            {
                // Reads the upper jaw only, which matches the lower jaw as long as the size is
                // always set through this property.
                return _upperJaw.LabelFontSize;
            }
            set
            {
                _upperJaw.LabelFontSize = value;
                _lowerJaw.LabelFontSize = value;
            }
        }

        /// <summary>
        /// Thickness of border around the number
        /// </summary>
        public int ToothNumberBorderThickness
        {
            get
            {
                return _toothNumberBorderThickness;
            }
            // Sets the unscaled base and the jaws' value together. Any size-based scaling applied
            // by AjustToothNumberBorderThickness is overwritten until the next size or DPI change.
            set
            {
                this.nonscaledToothNumberBorderThickness = value;
                _toothNumberBorderThickness = value;
                _upperJaw.ToothNumberBorderThickness = value;
                _lowerJaw.ToothNumberBorderThickness = value;
            }
        }

        public ToothDisplayMode ToothNumberDisplayMode
        {
            get
            {
                // Read from the upper jaw; the setter keeps both jaws on the same mode.
                return _upperJaw.ToothNumberDisplayMode;
            }
            set
            {
                _upperJaw.ToothNumberDisplayMode = value;
                _lowerJaw.ToothNumberDisplayMode = value;
            }
        }

        /// <summary>
        /// Gets or Sets the dental notation system to use
        /// </summary>
        public DentalConfig.DentalNotation DentalNotation
        {
            get
            {
                return this._notation;
            }
            set
            {
                this._notation = value;
                this._upperJaw.SetDentalNotation(value);
                this._lowerJaw.SetDentalNotation(value);
            }
        }

        /// <summary>
        /// Adds a bunch of legends to the list of keys to use in legend. The dictionary key is used as legend text
        /// and the assigned value is the color to show aside the legend text.
        /// </summary>
        /// <param name="legendBunch"> Dictionary with tuples to correspondeding legend content</param>
        public void AddLegendBunch(IDictionary<string, Color> legendBunch)
        {
            // Entries are added one by one and the legend is rebuilt once at the end, rather than
            // once per entry as repeated AddLegend calls would do.
            foreach (KeyValuePair<string, Color> item in legendBunch)
            {
                _legend.AddLegend(item.Key, item.Value);
            }
            DoUpdateLegend();
        }

        /// <summary>
        /// Adds a new legend entry to the legend component.
        /// </summary>
        /// <param name="text">Text to show in the legend component</param>
        /// <param name="color">Color to show aside the legend text</param>
        public void AddLegend(string text, Color color)
        {
            // Only the legend display is rebuilt. Teeth that already carry this key keep the
            // colour worked out when their key last changed in ToothColorKeyChangedListener.
            _legend.AddLegend(text, color);
            DoUpdateLegend();
        }
        /// <summary>
        /// Removes the legend entry with the matching key
        /// </summary>
        /// <param name="key">Key of the legend to remove</param>
        public void RemoveLegend(string key)
        {
            // The used-key counts are untouched, and teeth using the removed key keep their
            // current highlight colour.
            _legend.RemoveLegend(key);
            DoUpdateLegend();
        }
        /// <summary>
        /// Clears the legend list.
        /// </summary>
        public void ClearLegend()
        {
            // A new Legend object replaces the old one. The used-key counts are kept, so the
            // teeth's keys still count as in use.
            _legend = new Legend.Legend();
            DoUpdateLegend();
        }

        private void UpdateLast(BitmapSource src)
        {
            if (_lastLegendImage != null)
            {
                _lastLegendImage.Clear();
            }
            _lastLegendImage = src as RenderTargetBitmap;
            src = null;
        }

        private Legend.LegendRenderHelper CreateLegendRenderer()
        {
            // A configured maximum of 0 means none is set, so 64 is used. PixelsPerDip is taken
            // from the control's current DPI so text is measured at the scale it is drawn.
            int maxFontSize = WPFToothSelectionControlv2.Utils.ArchDescriptorProvider.GetInstance().MaxFontSizeForLegend;
            if (maxFontSize == 0) maxFontSize = 64;
            Legend.LegendRenderHelper lrh = new Legend.LegendRenderHelper(fontFamily, 15.0,
                                                                          maxFontSize,
                                                                          VisualTreeHelper.GetDpi(this).PixelsPerDip);
            return lrh;
        }

        /// <summary>
        /// Showing the updated legend
        /// </summary>
        private void DoUpdateLegend()
        {
            // since clear the collection results in only one notificaton this is valid emplementation
            LegendItems.Clear();
            // reset padding here
            this.legendContainer.Padding = new Thickness(0.0);

            // With no key in use and only used entries wanted, the legend is collapsed. This
            // happens even while rendering is suppressed, because the suppression check comes
            // after it.
            if (_usedColorKeys.Count == 0)
            {
                // we have no color keys in use thus we don't have a legend to show
                if (!ShowUnusedLegends)
                {
                    this.legendContainer.Visibility = Visibility.Collapsed;
                    return;
                }
            }

            // While a RenderSuppressor is held the rebuild is only flagged. LegendItems was
            // already cleared above, so it stays empty until the deferred rebuild runs.
            if (_SupressRenderHolderCount > 0)
            {
                this._RenderUpdateRequired = true;
                return;
            }

            // Before loading, or while the container's Width is NaN because it has not been sized
            // yet, nothing is built and visibility is left as it was.
            Legend.LegendRenderHelper helper = CreateLegendRenderer();
            Size s = new Size(this.legendContainer.Width, this.legendContainer.Height);
            if (!this.IsLoaded) return;
            if (Double.IsNaN(s.Width)) return;

            Dictionary<string, Color> legendsToUse = new Dictionary<string, Color>();

            // With no registered entries at all, the legend is collapsed whatever
            // ShowUnusedLegends says.
            if (_legend.IsEmpty)
            {
                this.legendContainer.Visibility = Visibility.Collapsed;
                return;
            }

            // Every registered entry is taken, deduplicated by sanitised text; the first colour
            // wins and later duplicates are only written to the trace output.
            if (ShowUnusedLegends)
            {
                foreach (KeyValuePair<string, Color> item in _legend.LegendPair)
                {
                    string text = SanitizeLegendText(item.Key);
                    if (!legendsToUse.ContainsKey(text))
                    {
                        legendsToUse.Add(text, item.Value);
                    }
                    else
                    {
                        Trace.WriteLine($"Multiple Match{Environment.NewLine}" + item.Key + Environment.NewLine + text);
                    }
                }
            }
            else
            {
                // When only used legends are shown, an entry is taken only if some tooth currently
                // carries its key, matched against the raw key before sanitising. Texts that
                // become equal after sanitising keep only their first colour.
                foreach (KeyValuePair<String, Color> item in _legend.LegendPair)
                {
                    if (_usedColorKeys.ContainsKey(item.Key))
                    {
                        legendsToUse.TryAdd(SanitizeLegendText(item.Key), item.Value);
                    }
                }
            }

            // When only used entries are wanted and none of the keys in use is registered, the set
            // is empty and the legend is hidden.
            if (legendsToUse.Count == 0)
            {
                this.legendContainer.Visibility = Visibility.Collapsed;
                return;
            }

            // Each rebuild reads the marker border colour from configuration.
            Color legendMarkerBorderColor =
                DentalConfig.ConfigBase.ColorParams.GetColorWPFFromXamlOrConfig("LegendColors", "LegendMarkerStroke");

            // One TextDimensionInfo is computed for all texts against the container size; every
            // item uses its FontSize, and its Height per item drives the padding below.
            Legend.TextDimensionInfo textDimentions = helper.DetermineFontSizeFittingAllLegendItem(legendsToUse.Keys, new Size(this.legendContainer.Width, this.legendContainer.Height));
            foreach (KeyValuePair<string, Color> item in legendsToUse)
            {
                LegendItem li = new LegendItem(item.Key, item.Value, legendMarkerBorderColor, LegendTextColor,
                                               textDimentions.FontSize, LegendBorderThickness, this.fontFamily);
                LegendItems.Add(li);
            }
            // The top padding centres the stack of items vertically: a container 400 high with 5
            // items of height 30 gets (400 - 150) / 2 = 125. Items taller than the container clamp
            // the padding to 0.
            this.legendContainer.Padding = new Thickness(0.0, Math.Max(0.0, (this.legendContainer.Height - (textDimentions.Height * legendsToUse.Count)) / 2.0), 0.0, 0.0);

            if (LegendItems.Count > 0)
            {
                this.legendContainer.Visibility = Visibility.Visible;
            }
            else
            {
                this.legendContainer.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Resets all colors to default color values
        /// </summary>
        public void ResetToDefault()
        {
            _upperJaw.ResetToDefault();
            _lowerJaw.ResetToDefault();

            // Counts are cleared and the legend rebuilt only when it lists used entries; with
            // ShowUnusedLegends on, neither is touched here.
            if (!ShowUnusedLegends)
            {
                _usedColorKeys.Clear();
                DoUpdateLegend();
            }
        }

        /// <summary>
        /// Hides all used connectors
        /// </summary>
        public void HideAllConnectors()
        {
            // Hides connectors and keeps their selection, the same as passing false.
            HideAllConnectors(false);
        }

        /// <summary>
        /// Hides all used connectors
        /// </summary>
        /// <param name="cleanSelection">If true the connector selection will be deleted</param>
        public void HideAllConnectors(bool cleanSelection)
        {
            // Visibility is switched first; with cleanSelection each connector is also set to
            // unselected.
            this.ChangeJawConnectorsState(_upperJaw, false);
            this.ChangeJawConnectorsState(_lowerJaw, false);
            if (cleanSelection)
            {
                this.ChangeJawConnectorsSelection(_upperJaw, false);
                this.ChangeJawConnectorsSelection(_lowerJaw, false);
            }
        }

        /// <summary>
        /// Shows all used connectors
        /// </summary>
        public void ShowAllConnectors()
        {
            this.ChangeJawConnectorsState(_upperJaw, true);
            this.ChangeJawConnectorsState(_lowerJaw, true);
        }

        /// <summary>
        /// Shows all used connectors
        /// </summary>
        /// <param name="cleanSelection">If true the connector selection will be cleared</param>
        public void ShowAllConnectors(bool cleanSelection)
        {
            // Shows every connector; with cleanSelection each one is also set to unselected, the
            // same reset HideAllConnectors performs.
            this.ChangeJawConnectorsState(_upperJaw, true);
            this.ChangeJawConnectorsState(_lowerJaw, true);
            if (cleanSelection)
            {
                this.ChangeJawConnectorsSelection(_upperJaw, false);
                this.ChangeJawConnectorsSelection(_lowerJaw, false);
            }
        }

        public void ClearConnectorsToolTip()
        {
            this._upperJaw.ClearConnectorsToolTip();
            this._lowerJaw.ClearConnectorsToolTip();
        }

        /// <summary>
        /// Goes through every id the jaw lists and looks the tooth up by its string form, so each
        /// listed id must be accepted by the jaw's indexer.
        /// </summary>
        private void ChangeJawConnectorsState(AbstractJaw jaw, bool state)
        {
            foreach (int toothId in jaw.GetToothIdList())
            {
                jaw[toothId.ToString()].ConnectorEnabled = state;
            }
        }

        private void ChangeJawConnectorsSelection(AbstractJaw jaw, bool selected)
        {
            foreach (int toothId in jaw.GetToothIdList())
            {
                jaw[toothId.ToString()].ConnectorSelected = selected;
            }
        }

        /// <summary>
        /// Sets Uncheked Color of connector (default semi-transparent white)
        /// </summary>
        public void SetConnectorColorUncheckedState(Color c)
        {
            // The colour is handed to each connector of both jaws; the connector decides how the
            // state colour is drawn.
            ChangeJawConnectorColorUncheckedState(_upperJaw, c);
            ChangeJawConnectorColorUncheckedState(_lowerJaw, c);
        }

        /// <summary>
        /// Sets Cheked Color of connector when the check is forced (default semi-transparent circle button with black button inside)
        /// </summary>
        public void SetConnectorColorCheckedState(Color c)
        {
            ChangeJawConnectorColorCheckedState(_upperJaw, c);
            ChangeJawConnectorColorCheckedState(_lowerJaw, c);
        }

        /// <summary>
        /// Sets Locked Color of connector when the check is locked (default whole circle colored now)
        /// </summary>
        public void SetConnectorColorLockedState(Color c)
        {
            ChangeJawConnectorColorLockedState(_upperJaw, c);
            ChangeJawConnectorColorLockedState(_lowerJaw, c);
        }

        /// <summary>
        /// Shared pattern of the three helpers below: a tooth for which ConnectorForToothControl
        /// returns null has no connector and is skipped, and every other connector receives the
        /// colour.
        /// </summary>
        private void ChangeJawConnectorColorLockedState(AbstractJaw jaw, Color c)
        {
            foreach (int toothId in jaw.GetToothIdList())
            {
                ConnectorControl ctrl = jaw.ConnectorForToothControl(toothId.ToString());
                if (ctrl != null)
                {
                    ctrl.ColorLockedState = c;
                }
            }
        }
        private void ChangeJawConnectorColorUncheckedState(AbstractJaw jaw, Color c)
        {
            foreach (int toothId in jaw.GetToothIdList())
            {
                ConnectorControl ctrl = jaw.ConnectorForToothControl(toothId.ToString());
                if (ctrl != null)
                {
                    ctrl.ColorUncheckedState = c;
                }
            }
        }

        private void ChangeJawConnectorColorCheckedState(AbstractJaw jaw, Color c)
        {
            foreach (int toothId in jaw.GetToothIdList())
            {
                ConnectorControl ctrl = jaw.ConnectorForToothControl(toothId.ToString());
                if (ctrl != null)
                {
                    ctrl.ColorCheckedState = c;
                }
            }
        }

        public string GetMesialToothIdForTooth(string ToothId)
        {
            string meIdStr = null;
            // Routes by the first character: '1' or '2' to the upper jaw, '3' or '4' to the lower
            // jaw, and any other character returns null. The id must be non-empty, since
            // ToothId[0] is read without a check.
            switch (ToothId[0])
            {
                case '1':
                case '2':
                    meIdStr = _upperJaw.GetMesialToothIdForTooth(ToothId);
                    break;
                case '3':
                case '4':
                    meIdStr = _lowerJaw.GetMesialToothIdForTooth(ToothId);
                    break;
            }
            return meIdStr;
        }

        public string GetDistalToothIdForTooth(string ToothId)
        {
            string idStr = null;
            // Same routing as GetMesialToothIdForTooth, asking the owning jaw for the distal
            // neighbour instead.
            switch (ToothId[0])
            {
                case '1':
                case '2':
                    idStr = _upperJaw.GetDistalToothIdForTooth(ToothId);
                    break;
                case '3':
                case '4':
                    idStr = _lowerJaw.GetDistalToothIdForTooth(ToothId);
                    break;
            }
            return idStr;
        }
        /// <summary>
        /// Trigger event with parameter data if tooth clicked
        /// </summary>
        /// <param name="e">Event parameter with tooth related data</param>
        protected virtual void OnToothClicked(ToothEventArgs e)
        {
            // In single-select mode lockJaw runs before anything else, restricting further clicks
            // to the jaw of this tooth until the tooth is released.
            if (!MultipleSelect)
            {
                lockJaw(e.ToothNumber.ToString());
            }

            // A change notification carrying the old and new tooth numbers is raised before the
            // new value is stored. ToothClicked subscribers are called last, so they read the
            // updated SelectedTooth.
            this.OnPropertyChanged(new DependencyPropertyChangedEventArgs(ToothSelectionControl.SelectedToothProperty, this.SelectedTooth, e.ToothNumber));
            SelectedTooth = e.ToothNumber;

            if (tcEventHandler != null)
                tcEventHandler(e);
        }

        /// <summary>
        /// Trigger event with parameter data if connector clicked
        /// </summary>
        /// <param name="e">Event parameter with connector related data</param>
        protected virtual void OnConnectorClicked(ConnectorEventArgs e)
        {
            if (ccEventHandler != null)
                ccEventHandler(e);
        }

        /// <summary>
        /// Trigger event with parameter data if tooth hovered
        /// </summary>
        /// <param name="e">Event parameter with tooth related data</param>
        protected virtual void OnToothHover(ToothEventArgs e)
        {
            if (thEventHandler != null)
                thEventHandler(e);
        }

        /// <summary>
        /// Used only in single-select mode. For an upper tooth (id starting with '1' or '2'),
        /// clicks on the lower jaw are blocked and allowed on the upper jaw. If the lower jaw had a
        /// selected tooth, SelectTooth is first called with that tooth's id on the lower jaw and
        /// then with the clicked id on the upper jaw. Every other id is treated as a lower tooth,
        /// with the steps mirrored. ToothReleaseNotifier lifts the block.
        /// </summary>
        private void lockJaw(string toothId)
        {
            if (toothId.StartsWith("1") || toothId.StartsWith("2"))
            {
                if (_lowerJaw.SelectedTooth > 0)
                {
                    _lowerJaw.SelectTooth(_lowerJaw.SelectedTooth.ToString());
                    _lowerJaw.ClickAllowed = false;
                    _upperJaw.ClickAllowed = true;
                    _upperJaw.SelectTooth(toothId);
                }
                else
                {
                    _lowerJaw.ClickAllowed = false;
                    _upperJaw.ClickAllowed = true;
                }
            }
            else
            {
                if (_upperJaw.SelectedTooth > 0)
                {
                    _upperJaw.SelectTooth(_upperJaw.SelectedTooth.ToString());
                    _upperJaw.ClickAllowed = false;
                    _lowerJaw.ClickAllowed = true;
                    _lowerJaw.SelectTooth(toothId);
                }
                else
                {
                    _lowerJaw.ClickAllowed = true;
                    _upperJaw.ClickAllowed = false;
                }
            }
        }

        /// <summary>
        /// Vertical stacking needs one jaw width. Horizontal places the jaws and the legend in
        /// columns: both jaws need two widths, a single jaw needs one, and a shown legend adds one
        /// more. With the fallback width, horizontal Both with a legend gives 3 × 2185 = 6555. An
        /// unmatched display mode gives 0.
        /// </summary>
        public double RequieredWidth
        {
            get
            {
                double result = 0.0;
                switch (JawAlignment)
                {
                    case JawAlignmentType.Vertical:
                        result = GetWidthInternal();
                        break;

                    case JawAlignmentType.Horizontal:
                        switch (DisplayMode)
                        {
                            case JawDisplayMode.Both:
                                result = ((this.AnyLegendEntryToShow == true) ? 3 : 2) * GetWidthInternal();
                                break;

                            case JawDisplayMode.Lower:
                            case JawDisplayMode.Upper:
                                result = ((this.AnyLegendEntryToShow == true) ? 2 : 1) * GetWidthInternal();
                                break;

                            default:
                                break;
                        }
                        break;
                }
                return result;
            }
        }

        /// <summary>
        /// Both jaws are sized with the upper jaw width from the descriptor; 0 means not configured
        /// and falls back to 2185.
        /// </summary>
        private static double GetWidthInternal()
        {
            double result = ArchDescriptorProvider.GetInstance().UpperJawWidth;
            if (result != 0.0)
            {
                return result;
            }

            return 2185.0;
        }

        /// <summary>
        /// Vertical height depends on which jaws are stacked. Horizontal places the jaws side by
        /// side, so one upper jaw height is enough. An unmatched alignment gives 0.
        /// </summary>
        public double RequieredHeight
        {
            get
            {
                double result = 0.0;
                switch (JawAlignment)
                {
                    case JawAlignmentType.Vertical:
                        result = GetHeightInternal(DisplayMode);
                        break;

                    case JawAlignmentType.Horizontal:
                        result = GetHeightInternal(JawDisplayMode.Upper);
                        break;
                }
                return result;
            }
        }

        /// <summary>
        /// Descriptor heights are used only when both are non-zero; upper 900 and lower 850 give
        /// 1750 for Both. Otherwise fixed fallbacks apply per mode, and an unmatched mode yields
        /// 1200 on either path.
        /// </summary>
        private static double GetHeightInternal(JawDisplayMode mode)
        {
            double upperJawHeight = ArchDescriptorProvider.GetInstance().UpperJawHeight;
            double lowerJawHeight = ArchDescriptorProvider.GetInstance().LowerJawHeight;
            if ((upperJawHeight != 0.0) && (lowerJawHeight != 0.0))
            {
                switch (mode)
                {
                    case JawDisplayMode.Both:
                        return upperJawHeight + lowerJawHeight;

                    case JawDisplayMode.Lower:
                        return lowerJawHeight;

                    case JawDisplayMode.Upper:
                        return (double)upperJawHeight;
                }
            }

            switch (mode)
            {
                case JawDisplayMode.Both:
                    return 3900.0;

                case JawDisplayMode.Lower:
                    return 1932.0;

                case JawDisplayMode.Upper:
                    return 1968.0;
            }

            return 1200.0;
        }

        /// <summary>
        /// Every size change recomputes the label outline thickness for the new size.
        /// </summary>
        private void ToothSelectionControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            AjustToothNumberBorderThickness(e.NewSize);
        }

        /// <summary>
        /// When either dimension falls below threshold × required size, the base outline is scaled
        /// by 1 + (shortfall / divider)² × factor, capped at the configured maximum factor;
        /// otherwise both jaws are given the unscaled base again. Unset descriptor values default
        /// to threshold 0.2, divider 150, factor 0.5 and no cap.
        /// </summary>
        private void AjustToothNumberBorderThickness(System.Windows.Size size)
        {
            ArchDescription descriptor = ArchDescriptorProvider.GetInstance();
            double sizeThreshold = descriptor.ToothLabelOutlineThicknessThreshold2ScaleFrom.GetValueOrDefault(0.2);
            double minimumRequieredWidth = this.RequieredWidth * sizeThreshold;
            double minimumRequieredHeight = this.RequieredHeight * sizeThreshold;

            // Size.Empty is replaced by the required size; with a threshold below 1 that size
            // passes the check and the base thickness is restored.
            if (size.Equals(System.Windows.Size.Empty))
            {
                size = new System.Windows.Size(this.RequieredWidth, this.RequieredHeight);
            }
            // NaN dimensions are filled from the actual size. Equals is used because NaN == NaN is
            // false, while NaN.Equals(NaN) is true.
            if (size.Height.Equals(Double.NaN))
            {
                if (!this.ActualHeight.Equals(Double.NaN))
                {
                    size.Height = this.ActualHeight;
                }
            }
            if (size.Width.Equals(Double.NaN))
            {
                if (!this.ActualWidth.Equals(Double.NaN))
                {
                    size.Width = this.ActualWidth;
                }
            }

            // Example with the fallbacks, horizontal Both with a legend: required 6555 × 1968 and
            // threshold 0.2 give minimums 1311 × 393.6. A size of 1011 × 500 is short only in
            // width, by 300; 1 + (300 / 150)² × 0.5 = 3, so a base of 12 becomes 36.
            if ((size.Width < minimumRequieredWidth) || (size.Height < minimumRequieredHeight))
            {
                int devier = descriptor.ToothLabelOutlineThicknessDivider.GetValueOrDefault(150);
                double factorOnSqrt = descriptor.ToothLabelOutlineThicknessScaleFactorForSmallViewArea.GetValueOrDefault(0.5f);
                double maxScaleFactor = descriptor.ToothLabelOutlineThicknessMaxScaleFactor.GetValueOrDefault(float.PositiveInfinity);
                // diff starts at double.MaxValue, so Min keeps the height shortfall alone when the
                // width is fine; if both are short, the smaller shortfall is used.
                double diff = double.MaxValue;
                if (size.Width < minimumRequieredWidth)
                {
                    diff = minimumRequieredWidth - size.Width;
                }
                if (size.Height < minimumRequieredHeight)
                {
                    diff = System.Math.Min(diff, minimumRequieredHeight - size.Height);
                }
                double scalieFactor = 1.0 + (System.Math.Pow(diff / devier, 2) * factorOnSqrt);
                scalieFactor = System.Math.Min(maxScaleFactor, scalieFactor);
                // Scaling always starts from the cached unscaled ToothNumberBorderThickness, and
                // the int cast truncates: 12 × 2.7 = 32.4 becomes 32.
                _upperJaw.ToothNumberBorderThickness = (int)(ToothNumberBorderThickness * scalieFactor);
                _lowerJaw.ToothNumberBorderThickness = (int)(ToothNumberBorderThickness * scalieFactor);
            }
            else
            {
                _upperJaw.ToothNumberBorderThickness = ToothNumberBorderThickness;
                _lowerJaw.ToothNumberBorderThickness = ToothNumberBorderThickness;
            }

            // Only when the process command line contains this text does the control's tooltip
            // show the lower jaw's current outline thickness.
            if (Environment.CommandLine.Contains("PerformanceDebugopmode"))
            {
                ToolTip = _lowerJaw.ToothNumberBorderThickness;
            }
        }

        private bool SingleJawShown
        {
            get
            {
                return this.DisplayMode == JawDisplayMode.Lower || this.DisplayMode == JawDisplayMode.Upper;
            }
        }

        /// <summary>
        /// In single-select mode, a release in either jaw re-enables clicks on both jaws, whichever
        /// jaw reported it; in multi-select mode nothing changes.
        /// </summary>
        void ToothReleaseNotifier(AbstractJaw jaw)
        {
            if (!MultipleSelect)
            {
                _upperJaw.ClickAllowed = true;
                _lowerJaw.ClickAllowed = true;
            }
        }

        /// <summary>
        /// When false, colour-key changes still update counts and tooth colours but leave the
        /// legend as it is until UpdateLegend is called.
        /// </summary>
        public bool UpdateLegendOnColorChange { get; set; }

        /// <summary>
        /// Public entry to the same rebuild, for example after a batch of key changes made with
        /// UpdateLegendOnColorChange off; it is still deferred while a render suppressor is held.
        /// </summary>
        public void UpdateLegend()
        {
            DoUpdateLegend();
        }

        /// <summary>
        /// Keeps _usedColorKeys as a count of teeth per key and recolours the tooth. Example: two
        /// teeth on key A give A = 2; when one switches to B, A drops to 1 and B is added with 1;
        /// when the last A tooth switches to an empty key, A is removed. Null and empty new keys
        /// are never counted.
        /// </summary>
        private void ToothColorKeyChangedListener(string oldKey, string newKey, ToothControl item)
        {
            if (oldKey != null)
            {
                if (this._usedColorKeys.ContainsKey(oldKey))
                {
                    // A count of 1 removes the key instead of leaving 0, so the dictionary's Count
                    // reflects only keys in use, which DoUpdateLegend and AnyLegendEntryToShow
                    // rely on.
                    if (this._usedColorKeys[oldKey] == 1)
                    {
                        _usedColorKeys.Remove(oldKey);
                    }
                    else
                    {
                        _usedColorKeys[oldKey] -= 1;
                    }
                }
            }

            if (newKey != null && this._usedColorKeys.ContainsKey(newKey))
            {
                _usedColorKeys[newKey] += 1;
            }
            else if (newKey != null && newKey != String.Empty)
            {
                _usedColorKeys.Add(newKey, 1);
            }

            // A tooth left without a key is highlighted black.
            if (newKey == null || newKey == String.Empty)
            {
                // reset the evaluation state but force the partial update now and enable partial updates for this control again
                bool oldValue = item.UpdateControlOnSinglePropertyChanged;
                item.UpdateControlOnSinglePropertyChanged = true;
                item.HighlightColor = Brushes.Black.Color;
                item.UpdateControlOnSinglePropertyChanged = oldValue;
            }
            else
            {
                // A key missing from the legend falls back to ColorForUnknownKey, magenta unless
                // changed. The colour is looked up once here, so later legend edits do not
                // recolour this tooth.
                Color evaluatedColor = _legend.LegendPair.ContainsKey(newKey) ? this._legend.LegendPair[newKey] : ColorForUnknownKey;
                // reset the evaluation state but force the partial update now and enable partial updates for this control again
                bool oldValue = item.UpdateControlOnSinglePropertyChanged;
                item.UpdateControlOnSinglePropertyChanged = true;
                item.HighlightColor = evaluatedColor;
                item.UpdateControlOnSinglePropertyChanged = oldValue;
            }

            // Skipped when UpdateLegendOnColorChange is false, leaving the legend stale until
            // UpdateLegend is called.
            if (this.UpdateLegendOnColorChange)
            {
                this.DoUpdateLegend();
            }
        }

        /// <summary>
        /// Finds the jaw through ToothServices.GetJawForTooth and returns the label's border brush,
        /// or null when that jaw has no label for the id. An id that maps to neither jaw leaves
        /// jawUI null and the call on it throws, so callers must pass an id that belongs to a jaw.
        /// </summary>
        public Brush GetBrushForToothLabel(string toothId)
        {
            Brush result = null;
            AbstractJaw jawUI = GetJawUIObjectForTooth(toothId);
            ToothLabel tl = jawUI.GetToothLabelByToothId(toothId);
            if (tl != null)
            {
                return tl.LabelBorderColor;
            }
            return result;
        }

        /// <summary>
        /// Same lookup as GetBrushForToothLabel; when the jaw has no label for the id, nothing
        /// happens.
        /// </summary>
        public void SetBrushForToothLabel(string toothId, Brush brush)
        {
            AbstractJaw jawUI = GetJawUIObjectForTooth(toothId);
            ToothLabel tl = jawUI.GetToothLabelByToothId(toothId);
            if (tl != null)
            {
                tl.LabelBorderColor = brush;
            }
        }

        /// <summary>
        /// Maps the jaw value returned by ToothServices to the jaw control; any value other than
        /// Upper or Lower returns null.
        /// </summary>
        private AbstractJaw GetJawUIObjectForTooth(string toothId)
        {
            dorlaNia.Jaws jawEnum = dorlaNia.ToothServices.GetJawForTooth(toothId);
            AbstractJaw jawUI = null;
            switch (jawEnum)
            {
                case dorlaNia.Jaws.Upper:
                    jawUI = this._upperJaw;
                    break;

                case dorlaNia.Jaws.Lower:
                    jawUI = this._lowerJaw;
                    break;

                default:
                    break;
            }

            return jawUI;
        }

        /// <summary>
        /// Write-only: the flag is pushed to both jaws, and the control keeps no copy to read back.
        /// </summary>
        public bool AllowDragDropCopyToothControl
        {
            set
            {
                this._upperJaw.AllowDragDropCopyToothControl = value;
                this._lowerJaw.AllowDragDropCopyToothControl = value;
            }
        }

        /// <summary>
        /// Write-only: both jaws get the same handler, and the control keeps no copy.
        /// </summary>
        public DragDropCopyToothControlHandler DragDropCopyToothControlHandler
        {
            set
            {
                this._upperJaw.DragDropCopyToothControlHandler = value;
                this._lowerJaw.DragDropCopyToothControlHandler = value;
            }
        }

        /// <summary>
        /// Number of live RenderSuppressor holds; DoUpdateLegend defers its work while this is
        /// above zero.
        /// </summary>
        private int _SupressRenderHolderCount = 0;

        /// <summary>
        /// Meant for a using block around a batch of legend-affecting changes. Holds nest, and each
        /// returned object must be disposed once to release its hold.
        /// </summary>
        public IDisposable GetRenderSuppressor()
        {
            return new RenderSuppressor(this);
        }

        /// <summary>
        /// Counts one hold on the control: construction raises the count and disposal lowers it.
        /// When the last hold goes and an update was skipped in the meantime, the legend is
        /// rebuilt.
        /// </summary>
        private class RenderSuppressor : IDisposable
        {
            public RenderSuppressor(ToothSelectionControl r)
            {
                if (r != null)
                {
                    // A weak reference, so a suppressor that is never disposed does not keep the
                    // control alive.
                    m_wRef = new WeakReference(r);
                    // Interlocked keeps the count correct when suppressors are created or disposed
                    // on different threads.
                    int renderSuppressCounter = System.Threading.Interlocked.Increment(ref r._SupressRenderHolderCount);
                }
            }

            public void Dispose()
            {
                WeakReference m_LocalRef = m_wRef;
                // Clearing the field before using it makes a second Dispose do nothing, so each
                // suppressor lowers the count only once.
                this.m_wRef = null;
                if (m_LocalRef != null)
                {
                    ToothSelectionControl r = m_LocalRef.Target as ToothSelectionControl;
                    if (r != null)
                    {
                        int renderSuppressCounter = System.Threading.Interlocked.Decrement(ref r._SupressRenderHolderCount);
                        // Only the disposal that brings the count to 0 may trigger the deferred
                        // rebuild.
                        if (renderSuppressCounter == 0)
                        {
                            if (r._RenderUpdateRequired)
                            {
                                // The rebuild touches UI elements, so from another thread it is
                                // queued on the control's dispatcher; on the UI thread it runs at
                                // once.
                                if (r.Dispatcher.Thread != System.Threading.Thread.CurrentThread)
                                {
                                    r.Dispatcher.BeginInvoke(new Action(() =>
                                    {
                                        r.ForceRenderUpdateNow();
                                    }));
                                }
                                else
                                {
                                    r.ForceRenderUpdateNow();
                                }
                            }
                        }
                    }
                }
            }

            private WeakReference m_wRef;
        }

        private void ForceRenderUpdateNow()
        {
            DoUpdateLegend();
        }

        /// <summary>
        /// Static pass-through that returns whatever DentalLCTSC.GetDongle returns, with no
        /// instance state involved.
        /// </summary>
        public static Dongle GetDongle()
        {
            return DentalLCTSC.GetDongle();
        }

        /// <summary>
        /// Loops while DentalLCTSC.IDCheck fails, showing a Retry/Cancel box each time: Retry
        /// checks again and Cancel throws. DAccessSynchronizerSyncException is swallowed and the
        /// method returns. Any other exception queues Environment.Exit(-6) on the application
        /// dispatcher, followed by a Kill attempt whose errors are ignored.
        /// </summary>
        public static void IDCheck()
        {
            try
            {
                if (!DentalLCTSC.IDCheck())
                {
                    while (!DentalLCTSC.IDCheck())
                    {
                        if (System.Windows.Forms.DialogResult.Cancel == System.Windows.Forms.MessageBox.Show(
                                                     "Dongle not found. " +
                                                     "Abort to stop the program." +
                                                     "Retry to search again " +
                                                     "or Ignore to continue without search.", "Warning",
                                                     System.Windows.Forms.MessageBoxButtons.RetryCancel,
                                                     System.Windows.Forms.MessageBoxIcon.Error))
                        {
                            // Cancel leaves through the general catch below, which ends the
                            // process.
                            throw new System.Exception();
                        }
                    }
                }
            }
            catch (DentalConfig.DAccessSynchronizerSyncException) { }
            catch (System.Exception)
            {
                // Exit is queued rather than called, so it runs later on the dispatcher thread;
                // Application.Current must exist at that point.
                System.Windows.Application.Current.Dispatcher.BeginInvoke(
                    new Action(() =>
                    {
                        System.Environment.Exit(-6);
                        try { Process.GetCurrentProcess().Kill(); } catch { }
                    }), null);
            }
        }

        // Track whether Dispose has been called.
        private bool disposed = false;

        public void Dispose()
        {
            Dispose(true);
            // Use SupressFinalize in case a subclass
            // of this type implements a finalizer.
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposed flag makes repeated calls do nothing; the jaws are disposed only on the
        /// explicit path where disposing is true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // If you need thread safety, use a lock around these  
            // operations, as well as in your methods that use the resource.
            if (!this.disposed)
            {
                if (disposing)
                {
                    // Dispose all managed resources still living in this jaw control
                    _upperJaw.Dispose();
                    _lowerJaw.Dispose();
                }
                // Indicate that the instance has been disposed.
                disposed = true;
            }
        }


        /// <summary>
        /// Only a change in PixelsPerDip recomputes the outline thickness, using the control's
        /// current RenderSize.
        /// </summary>
        protected override void OnDpiChanged(DpiScale oldDpi, DpiScale newDpi)
        {
            base.OnDpiChanged(oldDpi, newDpi);
            if (oldDpi.PixelsPerDip != newDpi.PixelsPerDip)
            {
                AjustToothNumberBorderThickness(this.RenderSize);
            }
        }

        /// <summary>
        /// Horizontal: three equal star columns hold the upper jaw, the lower jaw and the legend.
        /// Vertical: two equal rows hold the jaws, and the legend spans both rows, overlaying them
        /// at the margin set by UpdateLegendSizingAndPosition.
        /// </summary>
        private void UpdateComponentLayout(JawAlignmentType orientation)
        {
            // Both collections are cleared first, so switching orientation leaves no definitions
            // from the previous layout.
            this.jawContainer.ColumnDefinitions.Clear();
            this.jawContainer.RowDefinitions.Clear();
            if (orientation == JawAlignmentType.Horizontal)
            {
                this.jawContainer.ColumnDefinitions.Add(new ColumnDefinition());
                this.jawContainer.ColumnDefinitions.Add(new ColumnDefinition());
                this.jawContainer.ColumnDefinitions.Add(new ColumnDefinition());

                Grid.SetColumn(this._upperJaw, 0);
                Grid.SetColumn(this._lowerJaw, 1);
                Grid.SetColumn(this.legendContainer, 2);
            }
            else
            {
                this.jawContainer.RowDefinitions.Add(new RowDefinition());
                this.jawContainer.RowDefinitions.Add(new RowDefinition());

                Grid.SetRow(this._upperJaw, 0);
                Grid.SetRow(this._lowerJaw, 1);
                Grid.SetRow(this.legendContainer, 0);
                Grid.SetRowSpan(this.legendContainer, 2);
            }
        }

        /// <summary>
        /// Horizontal: the legend takes the upper jaw's size in its own column with no margin.
        /// Vertical: it is fitted between the jaws' legend anchor points and placed by its margin.
        /// </summary>
        private void UpdateLegendSizingAndPosition(JawAlignmentType orientation, JawDisplayMode mode)
        {
            if (orientation == JawAlignmentType.Horizontal)
            {
                this.legendContainer.Margin = new Thickness(0.0);
                this.legendContainer.Width = _upperJaw.Width;
                this.legendContainer.Height = _upperJaw.Height;
            }
            else
            {
                Point upperAnchorLeft = this._upperJaw.LeftAnchorLegend;
                Point upperAnchorRight = _upperJaw.RightAnchorLegend;
                Point lowerAnchorLeft = _lowerJaw.LeftAnchorLegend;
                Point lowerAnchorRight = _lowerJaw.RightAnchorLegend;

                double left;
                double top;
                double width;
                double height;
                if (DisplayMode == JawDisplayMode.Both)
                {
                    // Left is the larger left anchor plus half the width difference of the jaws:
                    // anchors 300 and 320 with jaw widths 2185 and 2085 give 320 + 50 = 370.
                    // Height runs from the upper anchor to the bottom of the upper jaw and on to
                    // the lower right anchor's Y.
                    left = Math.Max(lowerAnchorLeft.X, upperAnchorLeft.X) + (_upperJaw.Width - this._lowerJaw.Width) / 2.0;
                    top = (double)upperAnchorLeft.Y;
                    width = Math.Min(lowerAnchorRight.X - lowerAnchorLeft.X, upperAnchorRight.X - upperAnchorLeft.X);
                    height = _upperJaw.Height - upperAnchorLeft.Y + lowerAnchorRight.Y;
                }
                else if (this.DisplayMode == JawDisplayMode.Upper)
                {
                    // Upper only: the values are truncated to whole units, and the height runs
                    // from the anchor down to the bottom of the upper jaw.
                    left = (int)upperAnchorLeft.X;
                    top = (int)upperAnchorLeft.Y;
                    width = (int)(upperAnchorRight.X - upperAnchorLeft.X);
                    height = (int)(this._upperJaw.Height - upperAnchorLeft.Y);
                }
                else
                {
                    // Lower only: the legend starts at the top and ends at the lower left anchor's
                    // Y.
                    left = (double)lowerAnchorLeft.X;
                    top = 0d;
                    width = lowerAnchorRight.X - lowerAnchorLeft.X;
                    height = lowerAnchorLeft.Y;
                }

                this.legendContainer.Width = width;
                this.legendContainer.Height = height;
                this.legendContainer.Margin = new Thickness((double)left, top, 0.0, 0.0);
            }
        }

        private delegate void SetLegend();

        public static string SanitizeLegendText(string text)
        {
            // Null passes through. CRLF is removed before LF, so a Windows line break disappears
            // as a pair: "A\r\nB" becomes "AB", while a lone "\r" stays.
            if (text == null) return null;
            // Line breaks are removed so the text fits on one legend line. Different keys can then
            // become equal, which both branches of DoUpdateLegend handle.
            return text.Replace("\r\n", "").Replace("\n", "");
        }
    }
}
