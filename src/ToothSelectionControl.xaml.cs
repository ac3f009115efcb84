using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DentalConfig;
using exoScanManager;
using WPFToothSelectionControlv2.Utils;
using WPFToothSelectionControlv2.Utils.ImageProcessing;
using WPFToothSelectionControlv2.Utils.Legend;

namespace WPFToothSelectionControlv2;

/// <summary>
/// this control will display all the jaw teeth, allowing for see user interaction to a tooth by
/// change of color.
/// this tooth color corresponds to a key word on string format, and the color to this key word may be
/// set by the programer trough:
///     - code behind ( ToothSelectionControl.AddLegendBunch( IEnumerable toothKeyWordColor) )
/// The way this control will work:
///     - user clicks a tooth
///     - the tooth color will change to the color corresponding to the currently set legend ( called keyWordOnUse )
///     - once the tooth color change the UI will dispatch an event notifying of the tooth click and passing the current
///       instance of tooth selection control along with the id of the selected tooth
///     The color used for tooth control will correspond to the current tooth keyword, and they may be changed from the
///     code behind with ToothSelectionControl.AddLegendBunch(IEnumerable toothKeyWordColor), where it should pass a
///     <string,Color>. The string would be the key and the Color object which the color.
/// In order to find a tooth any of ToothSelectionControl or ToothControl may be used, on ToothSelectionControl there is
/// a direct mapping to ToothControl[string]
/// </summary>
public partial class ToothSelectionControl : UserControl, IDisposable, INotifyPropertyChanged
{
    public static readonly Brush DEFAULT_BRUSH_FOR_TOOTH_LABEL = new SolidColorBrush(Colors.White);

    #region >>>>>>>>>>>>>>>>>>>>> EVENTS <<<<<<<<<<<<<<<<<<<<<<<<<

    public event ToothClickedHandler ToothClicked;
    public event ToothHoverHandler ToothHover;
    public event ToothMouseDownHandler ToothMouseDown;
    public event ToothMouseUpHandler ToothMouseUp;
    public event ConnectorClickedHandler ConnectorClicked;

    /// <summary>
    /// Raised for RequieredWidth and RequieredHeight, which the inner grid of the XAML binds to.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;

    #endregion

    #region >>>>>>>>>> Properties to be exposed by design <<<<<<<<<<<<

    #region >>>> Legend <<<<

    private double _legendBorderThickness = 2;

    public double LegendBorderThickness
    {
        get { return _legendBorderThickness; }
        set
        {
            // Setting the current value again skips re-applying it to every item.
            if (_legendBorderThickness == value)
            {
                return;
            }

            _legendBorderThickness = value;
            if (LegendItems == null)
            {
                return;
            }

            // Only items already built are updated here. DoUpdateLegend builds new items with
            // LegendBorderThickness.
            foreach (var l in LegendItems)
            {
                l.MarkerBorderThickness = new Thickness(_legendBorderThickness);
            }
        }
    }

    #endregion

    /// <summary>
    /// color for keys not found in legend
    /// </summary>
    public Color ColorForUnknownKey { get; set; }

    public ObservableCollection<int> SelectedTeeth => _selectedTeeth;

    private ObservableCollection<int> _selectedTeeth = new ObservableCollection<int>();

    private Color _legendTextColor;

    public Color LegendTextColor
    {
        get { return _legendTextColor; }
        set
        {
            if (_legendTextColor == value)
            {
                return;
            }

            _legendTextColor = value;
            if (LegendItems == null)
            {
                return;
            }

            // Each item gets its own brush instance.
            foreach (var legendItem in LegendItems)
            {
                legendItem.TextForeground = new SolidColorBrush(_legendTextColor);
            }
        }
    }

    private Color _legendBorderColor;

    public Color LegendBorderColor
    {
        get { return _legendBorderColor; }
        set
        {
            if (_legendBorderColor == value)
            {
                return;
            }

            _legendBorderColor = value;
            if (LegendItems == null)
            {
                return;
            }

            foreach (var legendItem in LegendItems)
            {
                legendItem.MarkerBorderBrush = new SolidColorBrush(_legendBorderColor);
            }
        }
    }

    private double _legendTextBorderThickness;

    public double LegendTextBorderThickness
    {
        get { return _legendTextBorderThickness; }
        set
        {
            _legendTextBorderThickness = value;
            if (LegendItems == null)
            {
                return;
            }

            foreach (var legendItem in LegendItems)
            {
                legendItem.TextStrokeThickness = _legendTextBorderThickness;
            }
        }
    }

    /// <summary>
    /// All legend items must be exposed, one legend item will hold all values necessary to create a legend element
    /// </summary>
    private ObservableCollection<LegendItem> _legendItems = new ObservableCollection<LegendItem>();

    public ObservableCollection<LegendItem> LegendItems
    {
        get { return _legendItems; }
        set { _legendItems = value; }
    }

    /// <summary>
    /// done so a single selected items collection holds values of both jaws
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnSelectedTeethChanged(Object sender, EventArgs e)
    {
        // Rebuilt from both jaws on every change from either jaw, so upper-jaw teeth always come
        // before lower-jaw teeth.
        _selectedTeeth.Clear();

        _upperJaw.SelectedTeeth.ForEach(item => { _selectedTeeth.Add(item); });
        // Remove takes a value, not an index. It drops only the first entry equal to 0, the number
        // this control uses for no tooth, so at most one such entry goes per jaw.
        bool result = _selectedTeeth.Remove(0);

        _lowerJaw.SelectedTeeth.ForEach(item => { _selectedTeeth.Add(item); });
        result = _selectedTeeth.Remove(0);
    }

    #region >>>>> Legend End <<<<<

    #endregion

    #region Single/Multi-Select

    public static readonly DependencyProperty SelectionModeProperty = DependencyProperty.Register("SelectionMode",
        typeof(SelectionType),
        typeof(ToothSelectionControl), new UIPropertyMetadata(SelectionType.Normal, SelectionModeChangedCallback));

    private static int defaultToothNumberBorderThickness = 12;

    /// <summary>
    /// a nummerical representation regarding the actual border thickness of the tooth number label (white border)
    /// notice that changing this will afect all jawns, and vice-versa, since both are reporting to the mother control
    /// </summary>
    private int nonscaledToothNumberBorderThickness = defaultToothNumberBorderThickness;
    private int _toothNumberBorderThickness = defaultToothNumberBorderThickness;

    /// <summary>
    /// Change callbacks fire only on a change, never for a default value, so the layout and legend
    /// steps run here once at load. The order matters: the legend needs the sizes that
    /// UpdateLegendSizingAndPosition sets.
    /// </summary>
    private void ToothSelectionControl_Loaded(object sender, RoutedEventArgs e)
    {
        UpdateComponentLayout(JawAlignment);
        UpdateLegendSizingAndPosition(this.JawAlignment, this.DisplayMode);
        DoUpdateLegend();
    }

    private void ToothSelectionControl_Unloaded(object sender, RoutedEventArgs e)
    {
    }

    /// <summary>
    /// This method triggers when a tooth is pressed on either jaw, and rises the single event.
    /// </summary>
    /// <param name="e"></param>
    private void OnToothMouseDown(ToothMouseButtonEventArgs e)
    {
        ToothMouseDown?.Invoke(e);
    }

    private void OnToothMouseUp(ToothMouseButtonEventArgs e)
    {
        ToothMouseUp?.Invoke(e);
    }

    /// <summary>
    /// The currently type of interaction the user has with this control.
    /// It's a mode available only for skin-wize functions
    /// SelectionType.
    ///     Normal:
    ///         user clicks a tooth and it turns a color, click again and the tooth goes back to normal state
    ///     Required:
    ///         it's meant to change keyword on use, were every tooth previewed with a color shift when
    ///         SelectionMode is required, correspond to a keyword on ToothKeyWordOnLegend, if the user
    ///         does not select any keyword from the ToothKeyWordLegend once this controll goes into failing
    ///         mode.
    ///     NotAny:
    ///          the tooth do not change color, the user interaction with a tooth will trigger any app state changes
    /// </summary>
    public SelectionType SelectionMode
    {
        get { return (SelectionType)GetValue(SelectionModeProperty); }
        set { SetValue(SelectionModeProperty, value); }
    }

    private static void SelectionModeChangedCallback(DependencyObject depObject,
        DependencyPropertyChangedEventArgs args)
    {
        var toothSelectionControl = depObject as ToothSelectionControl;
        if (toothSelectionControl != null)
        {
            var selectionMode = (SelectionType)args.NewValue;
            // SelectedTooth goes back to 0, meaning no tooth, whenever the mode changes.
            toothSelectionControl.SelectedTooth = 0;
            toothSelectionControl._upperJaw.SelectionMode = selectionMode;
            toothSelectionControl._lowerJaw.SelectionMode = selectionMode;
        }
    }

    /// <summary>
    /// If set to true it will allow for multiple tooth selection before triggering events/visual changes
    /// </summary>
    public static readonly DependencyProperty MultipleSelectProperty = DependencyProperty.Register("MultipleSelect",
        typeof(bool), typeof(ToothSelectionControl),
        new FrameworkPropertyMetadata(false,
            MultipleSelectChangedChangedCallback));

    [Description("Allows to select multiple teeth at time")]
    [Browsable(true)]
    public bool MultipleSelect
    {
        get { return (bool)GetValue(MultipleSelectProperty); }
        set { SetValue(MultipleSelectProperty, value); }
    }

    private static void MultipleSelectChangedChangedCallback(DependencyObject depObject,
        DependencyPropertyChangedEventArgs args)
    {
        var toothSelectionControl = depObject as ToothSelectionControl;
        if (toothSelectionControl != null)
        {
            var selection = (bool)args.NewValue;
            toothSelectionControl.SelectedTooth = 0;
            toothSelectionControl._upperJaw.MultiSelect = selection;
            toothSelectionControl._lowerJaw.MultiSelect = selection;

            // Changing the mode also lifts any lock that lockJaw left on either jaw.
            toothSelectionControl._upperJaw.ClickAllowed = true;
            toothSelectionControl._lowerJaw.ClickAllowed = true;
        }
    }

    /// <summary>
    /// Holds the last tooth that was clicked/interacted
    /// </summary>
    [Browsable(false)]
    public static readonly DependencyProperty SelectedToothProperty = DependencyProperty.Register("SelectedTooth",
        typeof(int),
        typeof(ToothSelectionControl), new UIPropertyMetadata(0));

    /// <summary>
    /// A value of 0 means no tooth. It is set only by this control.
    /// </summary>
    public int SelectedTooth
    {
        get { return (int)GetValue(SelectedToothProperty); }
        private set { SetValue(SelectedToothProperty, value); }
    }

    /// <summary>
    /// Allow or not to show connectors
    /// </summary>
    public static readonly DependencyProperty ConnectorsEnabledProperty = DependencyProperty.Register(
        "ConnectorsEnabled",
        typeof(bool), typeof(ToothSelectionControl),
        new UIPropertyMetadata(true, ConnectorsEnabledChangedCallback));

    public bool ConnectorsEnabled
    {
        get { return (bool)GetValue(ConnectorsEnabledProperty); }
        set { SetValue(ConnectorsEnabledProperty, value); }
    }

    private static void ConnectorsEnabledChangedCallback(DependencyObject depObject,
        DependencyPropertyChangedEventArgs args)
    {
        var toothSelectionControl = depObject as ToothSelectionControl;
        if ((bool)args.NewValue)
        {
            toothSelectionControl.ShowAllConnectors();
        }
        else
        {
            toothSelectionControl.HideAllConnectors();
        }
    }

    public static readonly DependencyProperty DecreaseToothSizeWhenClickedProperty =
        DependencyProperty.Register("DecreaseToothSizeWhenClicked",
            typeof(bool), typeof(ToothSelectionControl),
            new UIPropertyMetadata(true, DecreaseToothSizeWhenClickedCallback));

    public bool DecreaseToothSizeWhenClicked
    {
        get { return (bool)GetValue(DecreaseToothSizeWhenClickedProperty); }
        set { SetValue(DecreaseToothSizeWhenClickedProperty, value); }
    }

    private static void DecreaseToothSizeWhenClickedCallback(DependencyObject depObject,
        DependencyPropertyChangedEventArgs args)
    {
        var toothSelectionControl = depObject as ToothSelectionControl;
        var data = (bool)args.NewValue;
        toothSelectionControl._upperJaw.DecreaseToothSizeWhenClicked = data;
        toothSelectionControl._lowerJaw.DecreaseToothSizeWhenClicked = data;
    }

    #endregion

    #endregion

    /// <summary>
    /// Ids with either upper prefix go to the upper jaw. Every other id, including unknown ones,
    /// goes to the lower jaw.
    /// </summary>
    public ToothControl this[string s]
    {
        get
        {
            return (s.StartsWith(ArchDescriptorProvider.GetInstance().ToothIdPrefixUpperLeft) ||
                    s.StartsWith(ArchDescriptorProvider.GetInstance().ToothIdPrefixUpperRight))
                ? _upperJaw[s]
                : _lowerJaw[s];
        }
    }

    /// <summary>
    /// get the middle point of an tooth id, takes into account if this control has been scalled up or down.
    /// </summary>
    /// <param name="toothId"></param>
    /// <returns></returns>
    public Point GetMiddlePointOfTooth(String toothId)
    {
        var scallingX = 1.0;
        var scallingY = 1.0;

        var currentWidth = this.ActualWidth;
        var currentHeight = this.ActualHeight;

        // Before the first layout, ActualWidth and ActualHeight are 0, so both factors are 0.
        scallingX = currentWidth / this.RequieredWidth;
        scallingY = currentHeight / this.RequieredHeight;

        AbstractJaw jawContainingTooth = null;
        if (toothId.StartsWith(ArchDescriptorProvider.GetInstance().ToothIdPrefixUpperLeft) ||
            toothId.StartsWith(ArchDescriptorProvider.GetInstance().ToothIdPrefixUpperRight))
        {
            jawContainingTooth = _upperJaw;
        }
        else if (toothId.StartsWith(ArchDescriptorProvider.GetInstance().ToothIdPrefixLowerLeft) ||
                 toothId.StartsWith(ArchDescriptorProvider.GetInstance().ToothIdPrefixLowerRight))
        {
            jawContainingTooth = _lowerJaw;
        }
        else
        {
            // An id that matches none of the four prefixes yields (0,0).
            return new Point();
        }

        var pt = jawContainingTooth.TranslatePoint(new Point(0, 0), this.viewbox);
        var jawX = pt.X;
        var jawY = pt.Y;

        Point scaledMidPoint = jawContainingTooth.GetMiddlePointOfTooth(toothId);

        // X and Y are scaled first and then shifted by the jaw's origin, which TranslatePoint
        // already gives in viewbox coordinates. Example: a lower tooth at Y 200 in a jaw whose
        // origin is at Y 966, with scallingY 0.5, ends at 200 * 0.5 + 966 = 1066.
        scaledMidPoint.X = (scaledMidPoint.X * scallingX) + jawX;
        scaledMidPoint.Y = (scaledMidPoint.Y * scallingY) + jawY;

        return scaledMidPoint;
    }

    /// <summary>
    /// this will define if the current legend holds keywords that are already been used, or not.
    /// </summary>
    public bool ShowUnusedLegends
    {
        get { return _showUsedLegends; }
        set
        {
            // The legend is rebuilt on every set, even when the value is unchanged.
            _showUsedLegends = value;
            DoUpdateLegend();
        }
    }

    /// <summary>
    /// True when unused entries are shown or when any tooth carries a key. RequieredWidth uses it
    /// to reserve room for the legend.
    /// </summary>
    public bool AnyLegendEntryToShow
    {
        get
        {
            bool result = ShowUnusedLegends;
            result |= _usedColorKeys.Count > 0;

            return result;
        }
    }

    private bool _showUsedLegends = false;

    /// <summary>
    /// this dependency will hold information if a jaw or both jaw will Visible/collapsed
    /// </summary>
    public static readonly DependencyProperty DisplayModeProperty =
        DependencyProperty.Register(
            "DisplayMode",
            typeof(JawDisplayMode),
            typeof(ToothSelectionControl),
            new PropertyMetadata(OnDisplayModeChanged)
        );

    /// <summary>
    /// Property that defines wether or not the both jaws are displayed, lower jaw or upper jaw
    /// </summary>
    public JawDisplayMode DisplayMode
    {
        get { return (JawDisplayMode)GetValue(DisplayModeProperty); }
        set { SetValue(DisplayModeProperty, value); }
    }

    private static void OnDisplayModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var control = d as ToothSelectionControl;
        if (control == null) return;

        var newValue = (JawDisplayMode)e.NewValue;
        control.AdjustDisplayModeRelatedData(newValue);
    }

    /// <summary>
    /// Collapsed rather than Hidden, so a jaw that is not shown takes no space. The legend is then
    /// resized for the new mode.
    /// </summary>
    private void AdjustDisplayModeRelatedData(JawDisplayMode value)
    {
        switch (value)
        {
            case JawDisplayMode.Both:
                _upperJaw.Visibility = Visibility.Visible;
                _lowerJaw.Visibility = Visibility.Visible;
                break;
            case JawDisplayMode.Lower:
                _upperJaw.Visibility = Visibility.Collapsed;
                _lowerJaw.Visibility = Visibility.Visible;
                break;
            case JawDisplayMode.Upper:
                _upperJaw.Visibility = Visibility.Visible;
                _lowerJaw.Visibility = Visibility.Collapsed;
                break;
        }

        UpdateLegendSizingAndPosition(this.JawAlignment, value);
        DoUpdateLegend();
    }

    /// <summary>
    /// this dependency will hold information if a jaw will display horizontaly or vertically
    /// </summary>
    public static readonly DependencyProperty JawAlignmentTypeProperty =
        DependencyProperty.Register(
            "JawAlignment",
            typeof(JawAlignmentType),
            typeof(ToothSelectionControl),
            new PropertyMetadata(OnJawAlignmentTypeChanged)
        );

    /// <summary>
    /// Property that defines wether a jaws is displayed horizontaly or vertically
    /// </summary>
    public JawAlignmentType JawAlignment
    {
        get { return (JawAlignmentType)GetValue(JawAlignmentTypeProperty); }
        set { SetValue(JawAlignmentTypeProperty, value); }
    }

    private static void OnJawAlignmentTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var control = d as ToothSelectionControl;
        if (control == null) return;

        var newValue = (JawAlignmentType)e.NewValue;
        control.AdjustAlignmentTypeRelatedData(newValue);
    }

    /// <summary>
    /// Method that will contain all necessary pipeline activation after a orientation change
    /// </summary>
    /// <param name="type"></param>
    private void AdjustAlignmentTypeRelatedData(JawAlignmentType type)
    {
        UpdateComponentLayout(type);
        UpdateLegendSizingAndPosition(type, DisplayMode);
        this.DoUpdateLegend();
    }

    #region >>>>>>>>>>>>>>>>>>>>> PROPORTIONAL RESCALE <<<<<<<<<<<<<<<<<<<<<<<

    private bool _proportionalRescale = false;


    public bool ProportionalResclale
    {
        get => _proportionalRescale;
        set
        {
            _proportionalRescale = value;
            UpdateViewBoxStrechMode(_proportionalRescale);
        }
    }

    private void UpdateViewBoxStrechMode(bool contentShouldScaleProportional)
    {
        // Uniform keeps the aspect ratio, while Fill stretches each axis independently to the
        // available space.
        viewbox.Stretch = contentShouldScaleProportional ? Stretch.Uniform : Stretch.Fill;
    }

    #endregion

    public double LabelFontSize
    {
        get { return _upperJaw.LabelFontSize; }
        set
        {
            _upperJaw.LabelFontSize = value;
            _lowerJaw.LabelFontSize = value;
        }
    }

    public Brush LicenseCheckPendingOverlayBackground
    {
        get { return (Brush)GetValue(LicenseCheckPendingOverlayBackgroundProperty); }
        set { SetValue(LicenseCheckPendingOverlayBackgroundProperty, value); }
    }

    // Using a DependencyProperty as the backing store for LicenseCheckPendingOverlayBackground.  This enables animation, styling, binding, etc...
    public static readonly DependencyProperty LicenseCheckPendingOverlayBackgroundProperty =
        DependencyProperty.Register("LicenseCheckPendingOverlayBackground", typeof(Brush),
            typeof(ToothSelectionControl),
            new PropertyMetadata((Brush)new SolidColorBrush(Color.FromArgb(255, 176, 176, 176))));

    public Brush LicenseCheckPendingOverlayForeground
    {
        get { return (Brush)GetValue(LicenseCheckPendingOverlayForegroundProperty); }
        set { SetValue(LicenseCheckPendingOverlayForegroundProperty, value); }
    }

    // Using a DependencyProperty as the backing store for LicenseCheckPendingOverlayForeground.  This enables animation, styling, binding, etc...
    public static readonly DependencyProperty LicenseCheckPendingOverlayForegroundProperty =
        DependencyProperty.Register("LicenseCheckPendingOverlayForeground", typeof(Brush),
            typeof(ToothSelectionControl),
            new PropertyMetadata((Brush)new SolidColorBrush(Color.FromArgb(255, 230, 230, 230))));

    public string LicenseCheckPendingTitle
    {
        get { return (string)GetValue(LicenseCheckPendingTitleProperty); }
        set { SetValue(LicenseCheckPendingTitleProperty, value); }
    }

    // Using a DependencyProperty as the backing store for LicenseCheckPendingTitle.  This enables animation, styling, binding, etc...
    public static readonly DependencyProperty LicenseCheckPendingTitleProperty =
        DependencyProperty.Register("LicenseCheckPendingTitle", typeof(string), typeof(ToothSelectionControl));

    public bool IsLicenseCheckPending
    {
        get { return (bool)GetValue(IsLicenseCheckPendingProperty); }
        set { SetValue(IsLicenseCheckPendingProperty, value); }
    }

    // Using a DependencyProperty as the backing store for IsLicenseCheckPending.  This enables animation, styling, binding, etc...
    public static readonly DependencyProperty IsLicenseCheckPendingProperty =
        DependencyProperty.Register("IsLicenseCheckPending", typeof(bool), typeof(ToothSelectionControl),
            new PropertyMetadata((bool)false));

    private bool disposed = false;

    private DentalNotation _notation;

    private bool _RenderUpdateRequired;

    private int _SupressRenderHolderCount;

    public ToothSelectionControl()
    {
        InitializeComponent();

        // Falls back to a fixed English title when the translation key is missing.
        if (ConfigBase.Translation.TryTranslate("iOTCore_license_pending_title",
                out string LicenseCheckPendingTitle))
        {
            this.LicenseCheckPendingTitle = LicenseCheckPendingTitle;
        }
        else
        {
            this.LicenseCheckPendingTitle = "Obtaining license, please wait...";
        }

        // When ToothColorOffset is unset, 150 becomes the filter default.
        BitmapFilter.SetDefaultOffset(ArchDescriptorProvider.GetInstance()
            .ToothColorOffset
            .GetValueOrDefault(150));
        ColorForUnknownKey = Colors.Magenta;
        viewbox.DataContext = this;
        // By default the legend is rebuilt on every tooth key change.
        UpdateLegendOnColorChange = true;

        _upperJaw.ToothClicked += OnToothClicked;
        _lowerJaw.ToothClicked += OnToothClicked;
        _upperJaw.ConnectorClicked += OnConnectorClicked;
        _lowerJaw.ConnectorClicked += OnConnectorClicked;

        _upperJaw.ToothReleased += ToothReleaseNotifier;
        _lowerJaw.ToothReleased += ToothReleaseNotifier;

        //  Tooth hovers
        _upperJaw.ToothHover += OnToothHover;
        _lowerJaw.ToothHover += OnToothHover;

        _upperJaw.ToothMouseDown += OnToothMouseDown;
        _lowerJaw.ToothMouseDown += OnToothMouseDown;

        _upperJaw.ToothMouseUp += OnToothMouseUp;
        _lowerJaw.ToothMouseUp += OnToothMouseUp;

        _upperJaw.SelectedTeethChanged += OnSelectedTeethChanged;
        _lowerJaw.SelectedTeethChanged += OnSelectedTeethChanged;

        _legend = new Legend();
        LegendTextColor = ConfigBase.ColorParams.GetColorWPFFromXamlOrConfig("legendText", "Black");
        this.DentalNotation = DentalNotation.FDI_Alternative;

        _upperJaw.ToothColorKeyChanged += ToothColorKeyChangedListener;
        _lowerJaw.ToothColorKeyChanged += ToothColorKeyChangedListener;

        // The jaw's own thickness replaces the static default of 12 here. A configured outline
        // thickness below overrides both.
        _toothNumberBorderThickness = _upperJaw.ToothNumberBorderThickness;

        this.UpdateViewBoxStrechMode(this.ProportionalResclale);

        Loaded += ToothSelectionControl_Loaded;
        Unloaded += ToothSelectionControl_Unloaded;

        var instance = ArchDescriptorProvider.GetInstance();
        // A value of 0 means not configured, and the jaws keep their font size.
        if (instance.ToothLabelFontSize != 0)
        {
            LabelFontSize = instance.ToothLabelFontSize;
        }

        // Any value from 0 upward is applied, so 0 is a valid setting. Only negative values keep
        // the jaw's own thickness.
        if (instance.ToothLabelOutlineThickness >= 0)
        {
            ToothNumberBorderThickness = instance.ToothLabelOutlineThickness;
        }

        var color = Colors.White;
        if (ConfigBase.ColorParams.TryGetColorFromXamlOrConfig("text", out color))
        {
            _upperJaw.ToothLabelBorderBrush = new SolidColorBrush(color);
            _lowerJaw.ToothLabelBorderBrush = new SolidColorBrush(color);
        }

        var brushColor = Colors.Black;
        if (ConfigBase.ColorParams.TryGetColorFromXamlOrConfig("toothLabelBrush", out brushColor))
        {
            _upperJaw.ToothLabelBrush = new SolidColorBrush(brushColor);
            _lowerJaw.ToothLabelBrush = new SolidColorBrush(brushColor);
        }

        // The default of IsInDesignMode is true only inside a designer. There the jaws and the
        // legend are hidden.
        if ((bool)DesignerProperties.IsInDesignModeProperty.GetMetadata(typeof(DependencyObject)).DefaultValue)
        {
            _upperJaw.Visibility = Visibility.Hidden;
            _lowerJaw.Visibility = Visibility.Hidden;
            legendContainer.Visibility = Visibility.Hidden;
            Background = new SolidColorBrush(Color.FromArgb(0xff, 71, 58, 109));
        }
    }

    /// <summary>
    /// Stored unscaled. The jaws may receive a scaled copy from AjustToothNumberBorderThickness on
    /// the next size or DPI change, while this getter keeps returning the unscaled value.
    /// </summary>
    public int ToothNumberBorderThickness
    {
        get { return _toothNumberBorderThickness; }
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
        get => _upperJaw.ToothNumberDisplayMode;
        set
        {
            _upperJaw.ToothNumberDisplayMode = value;
            _lowerJaw.ToothNumberDisplayMode = value;
        }
    }

    public DentalNotation DentalNotation
    {
        get => _notation;
        set
        {
            _notation = value;
            _upperJaw.SetDentalNotation(value);
            _lowerJaw.SetDentalNotation(value);
        }
    }

    public void AddLegendBunch(IDictionary<string, Color> legendBunch)
    {
        foreach (var pair in legendBunch)
        {
            this._legend.AddLegend(pair.Key, pair.Value);
        }

        this.DoUpdateLegend();
    }

    public void AddLegend(string text, Color color)
    {
        this._legend.AddLegend(text, color);
        this.DoUpdateLegend();
    }

    public void RemoveLegend(string key)
    {
        this._legend.RemoveLegend(key);
        this.DoUpdateLegend();
    }

    public void ClearLegend()
    {
        // A fresh Legend replaces the old one, but the used-key counts stay. Adding an entry back
        // shows it again for teeth that still carry that key.
        this._legend = new Legend();
        this.DoUpdateLegend();
    }

    private void UpdateLast(BitmapSource src)
    {
        // The previous bitmap is cleared before being replaced. A source that is not a
        // RenderTargetBitmap is stored as null.
        if (_lastLegendImage != null)
        {
            _lastLegendImage.Clear();
        }

        _lastLegendImage = src as RenderTargetBitmap;
        src = null;
    }

    Legend _legend;
    RenderTargetBitmap _lastLegendImage;

    private LegendRenderHelper CreateLegendRenderer()
    {
        var instance = ArchDescriptorProvider.GetInstance();
        var maxFontSizeForLegend = instance.MaxFontSizeForLegend;
        // A value of 0 means not configured, and 64 becomes the cap.
        if (maxFontSizeForLegend == 0)
        {
            maxFontSizeForLegend = 64;
        }

        var dpi = VisualTreeHelper.GetDpi(this);


        return new LegendRenderHelper(fontFamily, 15, maxFontSizeForLegend, dpi.PixelsPerDip);
    }

    private FontFamily fontFamily = new FontFamily("Lucida Console");

    private Dictionary<String, int> _usedColorKeys = new Dictionary<string, int>();

    /// <summary>
    /// Rebuilds LegendItems from scratch. The items are cleared before any early return, so every
    /// return leaves the legend empty. The returns for "not loaded" and "no width" also leave the
    /// container's visibility as it was.
    /// </summary>
    private void DoUpdateLegend()
    {
        // Every change of what RequieredWidth and RequieredHeight count runs through here.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(RequieredWidth)));
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(RequieredHeight)));

        this.LegendItems.Clear();
        this.legendContainer.Padding = new Thickness(0);

        // This check runs before the suppression check, so a legend with no used keys collapses
        // even while a suppressor is held.
        if (_usedColorKeys.Count == 0)
        {
            if (!ShowUnusedLegends)
            {
                this.legendContainer.Visibility = Visibility.Collapsed;
                return;
            }
        }

        // No updates while we wait, we are in the middle of changing
        if (this._SupressRenderHolderCount > 0)
        {
            // The flag lets the last RenderSuppressor to be disposed rebuild the legend.
            this._RenderUpdateRequired = true;
            return;
        }

        LegendRenderHelper rastered = CreateLegendRenderer();

        Size legendSize = new Size()
        {
            Width = this.legendContainer.Width,
            Height = this.legendContainer.Height
        };

        if (!IsLoaded)
        {
            return;
        }

        // Width stays NaN, the WPF default, until UpdateLegendSizingAndPosition sets it. The
        // Loaded handler runs that step before DoUpdateLegend so the first rebuild has a size.
        if (double.IsNaN(legendSize.Width))
        {
            return;
        }

        var pairsToShow = new Dictionary<string, Color>();
        if (this._legend.IsEmpty)
        {
            this.legendContainer.Visibility = Visibility.Collapsed;
            return;
        }

        if (ShowUnusedLegends)
        {
            // Keys are compared after sanitizing. When several keys sanitize to the same text, the
            // first keeps its color and the rest are only traced.
            foreach (var pair in this._legend.LegendPair)
            {
                string text = SanitizeLegendText(pair.Key);
                if (!pairsToShow.ContainsKey(text))
                {
                    pairsToShow.Add(text, pair.Value);
                }
                else
                {
                    Trace.WriteLine($"Duplicate legend text" +
                                    $"{Environment.NewLine}{pair.Key}" +
                                    $"{Environment.NewLine}{text}");
                }
            }
        }
        else
        {
            // Filtering matches the raw legend key against the used-key counts, before any
            // sanitizing. Of keys that sanitize to the same text, the first keeps its color.
            Dictionary<string, int> ck = this._usedColorKeys;
            foreach (var pair in this._legend.LegendPair)
            {
                if (ck.ContainsKey(pair.Key))
                {
                    pairsToShow.TryAdd(SanitizeLegendText(pair.Key), pair.Value);
                }
            }
        }

        if (pairsToShow.Count == 0)
        {
            this.legendContainer.Visibility = Visibility.Collapsed;
            return;
        }

        Color TextBackgroundColor = ConfigBase.ColorParams.GetColorWPFFromXamlOrConfig("legendFill", "White");

        var layoutInfo = rastered.DetermineFontSizeFittingAllLegendItem(pairsToShow.Keys, new Size(
            this.legendContainer.Width,
            this.legendContainer.Height));

        foreach (var pair in pairsToShow)
        {
            var item = new LegendItem(pair.Key, pair.Value,
                TextBackgroundColor, LegendTextColor,
                layoutInfo.FontSize, LegendBorderThickness,
                fontFamily);
            item.MarkerBorderBrush = new SolidColorBrush(LegendBorderColor);
            item.TextStrokeThickness = LegendTextBorderThickness;

            this.LegendItems.Add(item);
        }

        // Centres the rows vertically. Example: a container 1968 high with three rows of 100 gives
        // a top padding of (1968 - 300) / 2 = 834. Rows taller than the container clamp the
        // padding to 0.
        legendContainer.Padding = new Thickness
            (
                left: 0,
                top: Math.Max(0, (this.legendContainer.Height - layoutInfo.Height * pairsToShow.Count) / 2),
                right: 0,
                bottom: 0
            );

        this.legendContainer.Visibility = pairsToShow.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>
    /// Retores the control to the default state
    ///     - all teeth gets back to white
    ///     - the singleSelectTooth is null
    /// </summary>
    public void ResetToDefault()
    {
        _upperJaw.ResetToDefault();
        _lowerJaw.ResetToDefault();
        _upperJaw.ClearSelection();
        _lowerJaw.ClearSelection();
        SelectedTooth = 0;

        // Counts are wiped here only when unused entries are hidden. With ShowUnusedLegends on,
        // every entry is listed regardless of the counts.
        if (!this.ShowUnusedLegends)
        {
            _usedColorKeys.Clear();

            DoUpdateLegend();
        }
    }

    /// <summary>
    /// calls the jaws method to hide the connectors
    /// </summary>
    public void HideAllConnectors()
    {
        HideAllConnectors(false);
    }

    /// <summary>
    /// calls the jaws method to hide the connectors and clean connectors selection
    /// </summary>
    /// <param name="cleanSelection">set true to clean connectors selections</param>
    public void HideAllConnectors(Boolean cleanSelection)
    {
        ChangeJawConnectorsState(_upperJaw, false);
        ChangeJawConnectorsState(_lowerJaw, false);

        // The selection is cleared only on request. Hiding alone keeps track of which connectors
        // were selected.
        if (cleanSelection)
        {
            ChangeJawConnectorsSelection(_upperJaw, false);
            ChangeJawConnectorsSelection(_lowerJaw, false);
        }
    }

    /// <summary>
    /// calls the jaws method to show the connectors
    /// </summary>
    public void ShowAllConnectors()
    {
        ChangeJawConnectorsState(_upperJaw, true);
        ChangeJawConnectorsState(_lowerJaw, true);
    }

    /// <summary>
    /// calls the jaws method to show the connectors with option to clean connectors selection
    /// </summary>
    /// <param name="cleanSelection">set true to clean connectors selections</param>
    public void ShowAllConnectors(Boolean cleanSelection)
    {
        ChangeJawConnectorsState(_upperJaw, true);
        ChangeJawConnectorsState(_lowerJaw, true);

        if (cleanSelection)
        {
            ChangeJawConnectorsSelection(_upperJaw, false);
            ChangeJawConnectorsSelection(_lowerJaw, false);
        }
    }

    /// <summary>
    /// calls the jaws method to clear tooltips
    /// </summary>
    public void ClearConnectorsToolTip()
    {
        _upperJaw.ClearConnectorsToolTip();
        _lowerJaw.ClearConnectorsToolTip();
    }

    /// <summary>
    /// handles changes of connectors state
    /// </summary>
    /// <param name="jaw">jaw to change connector</param>
    /// <param name="state">state to set</param>
    private void ChangeJawConnectorsState(AbstractJaw jaw, Boolean state)
    {
        foreach (int id in jaw.GetToothIdList())
        {
            jaw[id.ToString()].ConnectorEnabled = state;
        }
    }

    /// <summary>
    /// handles changes of connectors selection
    /// </summary>
    /// <param name="jaw">jaw to change connector</param>
    /// <param name="selected">selection state to set</param>
    private void ChangeJawConnectorsSelection(AbstractJaw jaw, Boolean selected)
    {
        foreach (int id in jaw.GetToothIdList())
        {
            jaw[id.ToString()].ConnectorSelected = selected;
        }
    }

    /// <summary>
    /// set the unchecked color to connectors
    /// </summary>
    /// <param name="c">color to set</param>
    public void SetConnectorColorUncheckedState(Color c)
    {
        ChangeJawConnectorColorUncheckedState(_upperJaw, c);
        ChangeJawConnectorColorUncheckedState(_lowerJaw, c);
    }

    /// <summary>
    /// set the checked color to connectors
    /// </summary>
    /// <param name="c">color to set</param>
    public void SetConnectorColorCheckedState(System.Windows.Media.Color c)
    {
        ChangeJawConnectorColorCheckedState(_upperJaw, c);
        ChangeJawConnectorColorCheckedState(_lowerJaw, c);
    }

    /// <summary>
    /// set the locked color to connectors
    /// </summary>
    /// <param name="c">color to set</param>
    public void SetConnectorColorLockedState(Color c)
    {
        ChangeJawConnectorColorLockedState(_upperJaw, c);
        ChangeJawConnectorColorLockedState(_lowerJaw, c);
    }

    private void ChangeJawConnectorColorLockedState(AbstractJaw jaw, System.Windows.Media.Color c)
    {
        foreach (int id in jaw.GetToothIdList())
        {
            ConnectorControl con = jaw.ConnectorForToothControl(id.ToString());
            // Teeth without a connector are skipped.
            if (con != null)
            {
                con.ColorLockedState = c;
            }
        }
    }

    /// <summary>
    /// handles changes of connectors unchecked state color
    /// </summary>
    /// <param name="jaw">jaw to change connector</param>
    /// <param name="c">checked state color to set</param>
    private void ChangeJawConnectorColorUncheckedState(AbstractJaw jaw, System.Windows.Media.Color c)
    {
        foreach (int id in jaw.GetToothIdList())
        {
            ConnectorControl con = jaw.ConnectorForToothControl(id.ToString());
            if (con != null)
            {
                con.ColorUncheckedState = c;
            }
        }
    }

    /// <summary>
    /// handles changes of connectors checked state color
    /// </summary>
    /// <param name="jaw">jaw to change connector</param>
    /// <param name="c">checked state color to set</param>
    private void ChangeJawConnectorColorCheckedState(AbstractJaw jaw, System.Windows.Media.Color c)
    {
        foreach (int id in jaw.GetToothIdList())
        {
            ConnectorControl con = jaw.ConnectorForToothControl(id.ToString());
            if (con != null)
            {
                con.ColorCheckedState = c;
            }
        }
    }

    /// <summary>
    /// gets the tooth id for the tooth that is mesial to the one provided
    /// </summary>
    /// <param name="ToothId">tooth id for reference</param>
    /// <returns>mesial tooth id</returns>
    public String GetMesialToothIdForTooth(String ToothId)
    {
        String mesialToothId = null;

        // Dispatch is by the first character: 1–2 go to the upper jaw and 3–4 to the lower jaw.
        // Other characters return null, and an empty id throws IndexOutOfRangeException.
        switch (ToothId[0])
        {
            case '1':
            case '2':

                mesialToothId = _upperJaw.GetMesialToothIdForTooth(ToothId);
                break;
            case '3':
            case '4':
                mesialToothId = _lowerJaw.GetMesialToothIdForTooth(ToothId);
                break;
        }

        return mesialToothId;
    }

    /// <summary>
    /// gets the tooth id for the tooth that is distal to the one provided
    /// </summary>
    /// <param name="ToothId">tooth id for reference</param>
    /// <returns>distal tooth id</returns>
    public String GetDistalToothIdForTooth(String ToothId)
    {
        String distalToothId = null;

        switch (ToothId[0])
        {
            case '1':
            case '2':

                distalToothId = _upperJaw.GetDistalToothIdForTooth(ToothId);
                break;
            case '3':
            case '4':
                distalToothId = _lowerJaw.GetDistalToothIdForTooth(ToothId);
                break;
        }

        return distalToothId;
    }

    // >>>>>>>>>>>>>>>>>>>>>>> CALLBACKS <<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<
    protected virtual void OnToothClicked(ToothEventArgs e)
    {
        if (!MultipleSelect)
        {
            // In single-select mode the other jaw is locked before ToothClicked fires, so handlers
            // see the locked state.
            lockJaw(e.ToothNumber.ToString());
        }

        // Raised by hand before SelectedTooth is set, so OnPropertyChanged still sees a click on
        // the tooth that is already selected. SetValue with an unchanged value raises nothing.
        DependencyPropertyChangedEventArgs x = new DependencyPropertyChangedEventArgs(SelectedToothProperty,
            SelectedTooth,
            e.ToothNumber);
        OnPropertyChanged(x);

        SelectedTooth = e.ToothNumber;
        ToothClicked?.Invoke(e);
    }

    protected virtual void OnConnectorClicked(ConnectorEventArgs e)
    {
        if (ConnectorClicked != null)
        {
            ConnectorClicked(e);
        }
    }

    /// <summary>
    /// Calls the event that notifies a tooth is being hovered by the mouse
    /// </summary>
    /// <param name="e">tooth event args, to be routed</param>
    protected virtual void OnToothHover(ToothEventArgs e)
    {
        ToothHover?.Invoke(e);
    }

    /// <summary>
    /// perform jaw locks when in single select mode and a tooth has been clicked.
    /// this method assumes that this mode is being used, so no check is made
    /// and that a tooth has been successfully click, no check is made for that too
    /// </summary>
    /// <param name="toothId">tooth just clicked</param>
    private void lockJaw(String toothId)
    {
        if (toothId.StartsWith(ArchDescriptorProvider.GetInstance().ToothIdPrefixUpperLeft) ||
            toothId.StartsWith(ArchDescriptorProvider.GetInstance().ToothIdPrefixUpperRight))
        {
            if (_lowerJaw.SelectedTooth > 0)
            {
                // The other jaw's selected tooth is passed back to its own SelectTooth before that
                // jaw is locked. Only then is the clicked tooth selected in its own jaw.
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

            return;
        }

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

    #region RequieredWidth & RequieredHeight

    /// <summary>
    /// Horizontal layout places each shown jaw and the legend side by side, one GetWidthInternal
    /// each. With both jaws and a legend entry this is 3 * 2185 = 6555 at the fallback width, and
    /// without entries it is 4370. Vertical layout needs a single width because the legend is
    /// placed between the arch anchors.
    /// </summary>
    public double RequieredWidth
    {
        get
        {
            double widthAtLeast = 0;

            switch (JawAlignment)
            {
                case JawAlignmentType.Horizontal:
                    switch (DisplayMode)
                    {
                        case JawDisplayMode.Both:
                            widthAtLeast = ((AnyLegendEntryToShow) ? 3 : 2) * GetWidthInternal();
                            break;
                        default:
                            widthAtLeast = ((AnyLegendEntryToShow) ? 2 : 1) * GetWidthInternal();
                            break;
                    }

                    break;
                case JawAlignmentType.Vertical:
                    widthAtLeast = GetWidthInternal();
                    break;
            }

            return widthAtLeast;
        }
    }

    static double GetWidthInternal()
    {
        double upperJawWidth = ArchDescriptorProvider.GetInstance().UpperJawWidth;
        if (upperJawWidth != 0)
        {
            return upperJawWidth;
        }

        // This fallback is used only when UpperJawWidth is 0.
        return 2185;
    }

    public double RequieredHeight
    {
        get
        {
            double heightAtLeast = 0;

            switch (JawAlignment)
            {
                case JawAlignmentType.Horizontal:
                    // uses just one upper jaw, since it's as big as vertical mode for both jaws
                    heightAtLeast = GetHeightInternal(JawDisplayMode.Upper);
                    break;
                case JawAlignmentType.Vertical:
                    heightAtLeast = GetHeightInternal(DisplayMode);
                    break;
            }

            return heightAtLeast;
        }
    }

    static double GetHeightInternal(JawDisplayMode mode)
    {
        double upperJawHeight = ArchDescriptorProvider.GetInstance().UpperJawHeight;
        double lowerJawHeight = ArchDescriptorProvider.GetInstance().LowerJawHeight;

        // The configured heights are used only when both are non-zero. If either is 0, both fall
        // back.
        if (upperJawHeight != 0 && lowerJawHeight != 0)
        {
            switch (mode)
            {
                case JawDisplayMode.Both:
                    return upperJawHeight + lowerJawHeight;
                case JawDisplayMode.Lower:
                    return lowerJawHeight;
                case JawDisplayMode.Upper:
                    return upperJawHeight;
            }
        }

        switch (mode)
        {
            case JawDisplayMode.Both:
                // The Both fallback is the Upper and Lower fallbacks summed: 1968 + 1932 = 3900.
                return 3900;
            case JawDisplayMode.Lower:
                return 1932;
            case JawDisplayMode.Upper:
                return 1968;
        }

        // Reached only for a mode outside the three named values.
        return 1200;
    }

    #endregion

    /// <summary>
    /// method that exists only to attach the adjust of the tooth number border thickness to size changes
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ToothSelectionControl_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        AjustToothNumberBorderThickness(e.NewSize);
    }

    private void AjustToothNumberBorderThickness(Size size)
    {
        var instance = ArchDescriptorProvider.GetInstance();
        var threshold2ScaleFrom = instance.ToothLabelOutlineThicknessThreshold2ScaleFrom.GetValueOrDefault(0.2);

        // The limits are fractions of the required layout size. They are computed before the
        // incoming size is patched below.
        var limitX = this.RequieredWidth * threshold2ScaleFrom;
        var limitY = this.RequieredHeight * threshold2ScaleFrom;

        // A Size.Empty argument is treated as the full required size. That size is above the
        // limits whenever the threshold is below 1, so the unscaled thickness is restored.
        if (size.Equals(Size.Empty))
        {
            size = new Size(this.RequieredWidth, this.RequieredHeight);
        }

        // Equals is used here rather than == because NaN == NaN is false, while double.Equals
        // treats two NaN values as equal.
        if (size.Height.Equals(Double.NaN))
        {
            if (!this.ActualHeight.Equals(Double.NaN))
            {
                size.Height = this.ActualHeight;
            }
        }

        if (size.Width.Equals(Double.NaN))
            if (!this.ActualWidth.Equals(Double.NaN))
            {
                size.Width = this.ActualWidth;
            }

        if ((size.Width < limitX) || ((size.Height < limitY)))
        {
            var showBelowThresholdDivider =
                instance.ToothLabelOutlineThicknessDivider.GetValueOrDefault(150);

            var sizeFactorScale =
                instance.ToothLabelOutlineThicknessScaleFactorForSmallViewArea.GetValueOrDefault(0.5);

            var scaleFactorMaxScaleFactor =
                instance.ToothLabelOutlineThicknessMaxScaleFactor.GetValueOrDefault(double.PositiveInfinity);

            {
                // Starts at MaxValue, so when only one axis is below its limit, Math.Min keeps
                // that axis's shortfall. When both axes are below, the smaller shortfall wins.
                var diff = double.MaxValue;
                if (size.Width < limitX)
                {
                    diff = limitX - size.Width;
                }

                if (size.Height < limitY)
                {
                    diff = Math.Min(diff, limitY - size.Height);
                }

                // The shortfall below the limit grows the outline quadratically. Example: a
                // required size of 2185 x 3900 with the 0.2 default gives limits of 437 x 780. At
                // 300 x 700 the shortfalls are 137 and 80, and the smaller one is used: 1 + (80 /
                // 150)^2 * 0.5 ≈ 1.142, so a thickness of 12 becomes (int)13.7 = 13.
                var multiplier = 1 + Math.Pow(diff / showBelowThresholdDivider, 2) * sizeFactorScale;
                multiplier = Math.Min(scaleFactorMaxScaleFactor, multiplier);

                // The base is always the unscaled ToothNumberBorderThickness, so repeated size
                // changes never compound the multiplier.
                _upperJaw.ToothNumberBorderThickness = (int)(ToothNumberBorderThickness * multiplier);
                _lowerJaw.ToothNumberBorderThickness = (int)(ToothNumberBorderThickness * multiplier);
            }
        }
        else
        {
            _upperJaw.ToothNumberBorderThickness = this.ToothNumberBorderThickness;
            _lowerJaw.ToothNumberBorderThickness = this.ToothNumberBorderThickness;
        }

        // When the process runs with --debug-pack, the lower jaw's scaled outline is shown as a
        // tooltip.
        if (Environment.CommandLine.Contains("--debug-pack"))
        {
            ToolTip = _lowerJaw.ToothNumberBorderThickness;
        }
    }

    private bool SingleJawShown
    {
        get
        {
            return (DisplayMode == JawDisplayMode.Lower) ||
                   (DisplayMode == JawDisplayMode.Upper);
        }
    }

    #region Tooth Release Notifier Listener;

    /// <summary>
    /// Releasing a tooth in single-select mode undoes the lock that lockJaw set on either jaw.
    /// </summary>
    private void ToothReleaseNotifier(AbstractJaw jaw)
    {
        if (!MultipleSelect)
        {
            _upperJaw.ClickAllowed = true;
            _lowerJaw.ClickAllowed = true;
        }
    }

    #endregion

    #region UpdateLegendOnColoChange, to be exposed

    public bool UpdateLegendOnColorChange { get; set; }

    #endregion

    #region Force legend Update

    public void UpdateLegend()
    {
        DoUpdateLegend();
    }

    #endregion

    #region Handling UsedColorKeys

    /// <summary>
    /// Keeps a count, per key, of the teeth using that key. Example: two teeth on "A" give A = 2.
    /// Moving one of them to "B" gives A = 1 and B = 1, and moving the other to null removes A.
    /// Null and empty keys are never counted, and an old key missing from the map is ignored.
    /// </summary>
    private void ToothColorKeyChangedListener(string oldKey, string newKey, ToothControl item)
    {
        // cleaning the old keys counter
        if (oldKey != null)
        {
            if (_usedColorKeys.ContainsKey(oldKey))
            {
                if (_usedColorKeys[oldKey] == 1)
                {
                    var result = _usedColorKeys.Remove(oldKey);
                    Debug.Assert(result, "This value has to exist");
                }
                else
                {
                    _usedColorKeys[oldKey]--;
                }
            }
        }

        if (newKey != null && _usedColorKeys.ContainsKey(newKey))
        {
            _usedColorKeys[newKey]++;
        }
        else if (newKey != null && newKey != String.Empty)
        {
            _usedColorKeys.Add(newKey, 1);
        }

        // in the particular situation the key is set to null, to black (since there are no black legend items in this application)
        if (newKey == null || newKey == string.Empty)
        {
            // Forced on for this one assignment and then restored, so the item's own setting
            // survives.
            var bkp = item.UpdateControlOnSinglePropertyChanged;
            item.UpdateControlOnSinglePropertyChanged = true;

            item.HighlightColor = Colors.Black;

            item.UpdateControlOnSinglePropertyChanged = bkp;
        }
        else
        {
            // any key that is not in the legend will be shown with a known color.
            var color = (_legend.LegendPair.ContainsKey(newKey) ? _legend.LegendPair[newKey] : ColorForUnknownKey);

            var bkp = item.UpdateControlOnSinglePropertyChanged;
            item.UpdateControlOnSinglePropertyChanged = true;

            item.HighlightColor = color;

            item.UpdateControlOnSinglePropertyChanged = bkp;
        }

        // With UpdateLegendOnColorChange off, the counts still change, but the legend waits for
        // another DoUpdateLegend call such as UpdateLegend.
        if (UpdateLegendOnColorChange)
        {
            DoUpdateLegend();
        }
    }

    #endregion

    /// <summary>
    /// This method will notify which brush is currently bein used by the tooth name 
    /// outline in the given tooth id.
    /// </summary>
    /// <param name="toothId">tooth name</param>
    /// <returns>a brush either reusing the tooth number white border or using a custom brush</returns>
    public Brush GetBrushForToothLabel(String toothId)
    {
        Brush borderBrush = null;

        // GetJawUIObjectForTooth returns null for an id that maps to neither jaw, so the id must
        // belong to one of them.
        ToothLabel tooth = GetJawUIObjectForTooth(toothId).GetToothLabelByToothId(toothId);
        if (tooth != null)
        {
            return tooth.LabelBorderColor;
        }

        return borderBrush;
    }

    public void SetBrushForToothLabel(String toothId, Brush brush)
    {
        ToothLabel tooth = GetJawUIObjectForTooth(toothId).GetToothLabelByToothId(toothId);
        if (tooth != null)
        {
            tooth.LabelBorderColor = brush;
        }
    }

    /// <summary>
    /// Returns null for any Jaws value other than Upper or Lower.
    /// </summary>
    private AbstractJaw GetJawUIObjectForTooth(String toothId)
    {
        Jaws toothJaw = ToothServices.GetJawForTooth(toothId);
        AbstractJaw jaw = null;

        switch (toothJaw)
        {
            case Jaws.Upper:

                jaw = _upperJaw;
                break;
            case Jaws.Lower:

                jaw = _lowerJaw;
                break;
        }

        return jaw;
    }

    public bool AllowDragDropCopyToothControl
    {
        set
        {
            _upperJaw.AllowDragDropCopyToothControl = value;
            _lowerJaw.AllowDragDropCopyToothControl = value;
        }
    }

    public DragDropCopyToothControlHandler DragDropCopyToothControlHandler
    {
        set
        {
            _upperJaw.DragDropCopyToothControlHandler = value;
            _lowerJaw.DragDropCopyToothControlHandler = value;
        }
    }

    #region Render Suppressor

    /// <summary>
    /// This suppressor emulates being deleted so when rendering information multiple time
    /// in busy code while it changes, it doesn't have to regenerate the image everytime.
    /// </summary>
    /// <returns>a rendering suppressor</returns>
    public IDisposable GetRenderSuppressor()
    {
        return new RenderSuppressor(this);
    }

    /// <summary>
    /// Each instance holds one count on _SupressRenderHolderCount, and suppressors may nest. Only
    /// the Dispose that brings the count to 0 rebuilds the legend, and only if a rebuild was
    /// requested in the meantime.
    /// </summary>
    class RenderSuppressor : IDisposable
    {
        System.WeakReference m_wRef;

        public RenderSuppressor(ToothSelectionControl r)
        {
            if (r != null)
            {
                // A weak reference, so a suppressor that is never disposed does not keep the
                // control alive. If the control has been collected, Dispose does nothing.
                this.m_wRef = new WeakReference(r);

                // Interlocked, because a suppressor may be disposed on a thread other than the
                // dispatcher's.
                var holderCount = System.Threading.Interlocked.Increment(ref r._SupressRenderHolderCount);
            }
        }

        public void Dispose()
        {
            var wRef = this.m_wRef;
            // Clearing the reference first makes a second Dispose a no-op, so the count is never
            // decremented twice.
            this.m_wRef = null;

            if (wRef != null)
            {
                var r = wRef.Target as ToothSelectionControl;
                if (r != null)
                {
                    var newVal = System.Threading.Interlocked.Decrement(ref r._SupressRenderHolderCount);

                    if ((newVal == 0) && r._RenderUpdateRequired)
                    {
                        // The rebuild touches UI elements, so a rebuild requested from another
                        // thread is queued to the control's dispatcher.
                        if (r.Dispatcher.Thread != System.Threading.Thread.CurrentThread)
                        {
                            r.Dispatcher.BeginInvoke(new System.Action(() => { r.ForceRenderUpdateNow(); }));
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

    private void ForceRenderUpdateNow()
    {
        this.DoUpdateLegend();
    }

    #endregion

    private delegate void SetLegend();

    public static Dongle GetDongle()
    {
        return DentalLCTSC.GetDongle();
    }

    /// <summary>
    /// Loops through a Retry/Cancel prompt until the dongle check passes. Cancel throws, and the
    /// general catch then schedules Environment.Exit(-6). A DAccessSynchronizerSyncException
    /// instead ends the method normally.
    /// </summary>
    public static void IDCheck()
    {
        try
        {
            if (!DentalLCTSC.IDCheck())
            {
                while (!DentalLCTSC.IDCheck())
                {
                    if (System.Windows.Forms.DialogResult.Cancel ==
                        System.Windows.Forms.MessageBox.Show(
                            "\"exocadotoothselection\" Using the DLL without a valid welnodor license will lock the system in 60 minutes after the usage started.\r\n" +
                            "Please insert a valid welnodor license dongle and select retry in order to continue.",
                            "welnodor", System.Windows.Forms.MessageBoxButtons.RetryCancel,
                            System.Windows.Forms.MessageBoxIcon.Error))
                    {
                        throw new Exception();
                    }
                }
            }
        }
        catch (DentalConfig.DAccessSynchronizerSyncException)
        {
        }
        catch (Exception f)
        {
            // Needs Application.Current to be non-null. The exit runs after the current dispatcher
            // work, not inside this call.
            var delayedAction = Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                System.Environment.Exit(-6);
                try
                {
                    System.Diagnostics.Process.GetCurrentProcess().Kill();
                }
                catch
                {
                }
            }));
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Only the jaws are disposed. The flag makes later calls no-ops.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (disposed)
            return;

        if (disposing)
        {
            _upperJaw.Dispose();
            _lowerJaw.Dispose();
        }

        disposed = true;
    }

    protected override void OnDpiChanged(DpiScale oldDpi, DpiScale newDpi)
    {
        base.OnDpiChanged(oldDpi, newDpi);

        // Only a change in pixels per dip reruns the scaling, using the current RenderSize.
        if (oldDpi.PixelsPerDip != newDpi.PixelsPerDip)
        {
            AjustToothNumberBorderThickness(this.RenderSize);
        }
    }

    private void UpdateComponentLayout(JawAlignmentType orientation)
    {
        // Both definition lists are cleared first, so switching orientation never leaves rows or
        // columns from the other layout.
        this.jawContainer.ColumnDefinitions.Clear();
        this.jawContainer.RowDefinitions.Clear();

        if (orientation == JawAlignmentType.Horizontal)
        {
            // Auto tracks: a collapsed jaw or legend takes no room and a shown one its own size.
            this.jawContainer.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            this.jawContainer.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            this.jawContainer.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            Grid.SetColumn(_upperJaw, 0);
            Grid.SetColumn(_lowerJaw, 1);
            Grid.SetColumn(legendContainer, 2);
        }
        else
        {
            this.jawContainer.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            this.jawContainer.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            Grid.SetRow(_upperJaw, 0);
            Grid.SetRow(_lowerJaw, 1);
            // In vertical layout the legend spans both rows and sits over the jaws. The margin
            // from UpdateLegendSizingAndPosition positions it.
            Grid.SetRow(legendContainer, 0);
            Grid.SetRowSpan(legendContainer, 2);
        }
    }

    private void UpdateLegendSizingAndPosition(JawAlignmentType orientation, JawDisplayMode mode)
    {
        if (orientation == JawAlignmentType.Horizontal)
        {
            this.legendContainer.Margin = new Thickness(0);
            this.legendContainer.Width = _upperJaw.Width;
            this.legendContainer.Height = _upperJaw.Height;
        }
        else
        {
            var lUL = _upperJaw.LeftAnchorLegend;
            var rUL = _upperJaw.RightAnchorLegend;
            var lLL = _lowerJaw.LeftAnchorLegend;
            var rLL = _lowerJaw.RightAnchorLegend;

            double left, top, width, height;

            // With both jaws, the legend starts at the upper anchor and reaches the lower anchor.
            // Its height is what remains of the upper jaw below its anchor plus the lower anchor's
            // Y, e.g. 1968 - 1200 + 700 = 1468.
            if (this.DisplayMode == JawDisplayMode.Both)
            {
                left = Math.Max(lLL.X, lUL.X) + ((this._upperJaw.Width - this._lowerJaw.Width) / 2);
                top = lUL.Y;

                width = Math.Min(rLL.X - lLL.X, rUL.X - lUL.X);
                height = ((this._upperJaw.Height - lUL.Y) + rLL.Y);
            }
            else if (this.DisplayMode == JawDisplayMode.Upper)
            {
                // Upper-only values are truncated to whole units.
                left = (int)lUL.X;
                top = (int)lUL.Y;

                width = (int)(rUL.X - lUL.X);
                height = (int)((this._upperJaw.Height - lUL.Y));
            }
            else
            {
                left = lLL.X;
                // In lower-only mode the legend runs from the top of the container down to the
                // anchor at the bottom of tooth 47.
                top = 0;

                width = rLL.X - lLL.X;
                height = lLL.Y;
            }

            this.legendContainer.Width = width;
            this.legendContainer.Height = height;

            this.legendContainer.Margin = new Thickness
            (
                left: left,
                top: top,
                right: 0,
                bottom: 0
            );
        }
    }

    public static string SanitizeLegendText(string text)
    {
        // Null passes through as null.
        if (text == null)
        {
            return null;
        }

        // Each Replace makes a single pass. A run of two spaces becomes one, three or four become
        // two, and five or six become one.
        return text.Replace("  ", " ").Replace("   ", " ");
    }
}
