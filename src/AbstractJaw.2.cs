/*
 * Base WPF control for a tooth-selection jaw. Derived jaws supply the tooth ids, tooth controls,
 * labels and connectors through virtual lookups, and this class positions them, wires their events
 * and tracks which teeth are selected. InitializeToothControls builds the _toothList dictionary,
 * and the drag-drop, notation, color-key and selection members walk that dictionary, so it has to
 * run first. Mouse handlers on each ToothControl update the Clicked flags, SelectedTooth and
 * SelectedTeeth, then raise the jaw's own events. Connector Checked and Unchecked changes go
 * through connector_Checked into ConnectorClicked, where a subscriber can cancel and the check
 * state is reverted. On Loaded, each connector gets an adorner rotated to follow the arch.
 */
using DentalConfig;
using DentalGUIHelper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using WPFToothSelectionControlv2.Utils.Visitors;
using WPFToothSelectionControlv2.Utils;
using exoScanManager;

namespace WPFToothSelectionControlv2
{
    /// <summary>
    /// Implements IDisposable so that Dispose(bool) can dispose the connectors and tooth controls
    /// that the derived jaw resolves.
    /// </summary>
    internal class AbstractJaw : UserControl, IDisposable
    {
        private double _labelFontSize;
        private int _toothNumberBorderThickness;
        private Brush _toothLabelBrush;
        private Brush _toothLabelBorderBrush;
        /// <summary>
        /// Holds only the most recently added ToothColorKeyChanged handler; each add overwrites it,
        /// and remove leaves it as it is.
        /// </summary>
        private ToothColorKeyChangedHandler ToothColorKeyChangedRef;
        private int _textBorderWidth = 2;
        private bool _proportionalResclale;
        private bool _multiSelect;

        private bool _clickAllowed = true;
        /// <summary>
        /// Keyed by tooth id string, e.g. "13". It is null until InitializeToothControls runs, and
        /// the members that loop over its Values without a null check depend on that call having
        /// happened.
        /// </summary>
        internal Dictionary<string, ToothControl> _toothList;
        /// <summary>
        /// In Clicked mode a tooth stays selected only while the button is held; in Pressed mode
        /// each press toggles the tooth (see tc_MouseLeftButtonDown and tc_MouseLeftButtonUp).
        /// </summary>
        private SelectionType _selMode;
        private ToothDisplayMode _toothDisplayMode;
        /// <summary>
        /// 0 means no tooth is selected; otherwise this is the numeric id of the most recently
        /// selected tooth.
        /// </summary>
        private int _selectedTooth;
        /// <summary>
        /// Numeric ids of the teeth this class has marked Clicked; the single-select paths remove
        /// the previous id before adding a new one.
        /// </summary>
        private List<int> _selectedTeeth = new List<int>();
        /// <summary>
        /// Kept as a single delegate instance so that ResetToDefault can detach and reattach
        /// exactly the handler that InitializeToothControls attached.
        /// </summary>
        protected RoutedEventHandler checkedHandler;
        
        public AbstractJaw()
        {
            // IntPtr.Size is 8 only in a 64-bit process, so this check runs only there; a failed
            // IDCheck ends the process with exit code 0 before any other setup.
            if (IntPtr.Size == 8)
            {
                if (!DentalLCTSC.IDCheck())
                {
                    System.Environment.Exit(0);
                    return;
                }
            }


            // Goes through the setter, so 70 is also pushed to every label that
            // GetToothLabelByToothId can already find.
            LabelFontSize = 70;

            checkedHandler = new RoutedEventHandler(connector_Checked);
            // Connector adorners need connector positions from the Canvas, so they are added in
            // AbstractJaw_Loaded rather than here.
            this.Loaded += new RoutedEventHandler(AbstractJaw_Loaded);
        }
        #region PROPERTIES

        /// <summary>
        /// Property for the LabelFontSize, setting the size will change a fair few things.
        /// </summary>
        public double LabelFontSize
        {
            get { return _labelFontSize; }
            set
            {
                // Stores the size, then walks every tooth id and sets FontSize on each label it
                // finds. Ids without a label are skipped, and the value is pushed only at the
                // moment it is set.
                _labelFontSize = value;
                // set all the labels to the new
                List<int> l = GetToothIdList();
                if (l != null)
                {
                    foreach (int i in l)
                    {
                        ToothLabel t = GetToothLabelByToothId(i.ToString());
                        if (t != null)
                            t.FontSize = _labelFontSize;
                    }
                }
            }
        }


        public int ToothNumberBorderThickness
        {
            get { return _toothNumberBorderThickness; }
            set
            {
                // Same push-to-every-label pattern as LabelFontSize, applied to each label's
                // StrokeThickness.
                _toothNumberBorderThickness = value;
                // set all the labels to the new
                List<int> l = GetToothIdList();
                if (l != null)
                {
                    foreach (int i in l)
                    {
                        ToothLabel t = GetToothLabelByToothId(i.ToString());
                        if (t != null)
                            t.StrokeThickness = _toothNumberBorderThickness;
                    }
                }
            }
        }


        /// <summary>
        /// Gets or sets the Tooth label brush
        /// </summary>
        public Brush ToothLabelBrush
        {
            get
            {
                // Reads the first tooth's LabelColor once and caches it, so this getter needs at
                // least one tooth id that has a label.
                if (_toothLabelBrush == null)
                {
                    _toothLabelBrush = GetToothLabelByToothId(GetToothIdList().First().ToString()).LabelColor;
                }
                return _toothLabelBrush;
            }
            set
            {
                // Replaces the cached brush and writes it to every label, so the getter and the
                // labels stay in agreement.
                _toothLabelBrush = value;
                foreach (int i in GetToothIdList())
                {
                    ToothLabel t = GetToothLabelByToothId(i.ToString());
                    if (t != null)
                    {
                        t.LabelColor = _toothLabelBrush;
                    }
                }
            }
        }


        /// <summary>
        /// Gets or sets the Tooth label border brush
        /// </summary>
        public Brush ToothLabelBorderBrush
        {
            get
            {
                if (_toothLabelBorderBrush == null)
                {
                    // Same lazy cache as ToothLabelBrush. ResetToDefault nulls
                    // _toothLabelBorderBrush, so the next read takes the first label's border
                    // color again.
                    _toothLabelBorderBrush = GetToothLabelByToothId(GetToothIdList().First().ToString()).LabelBorderColor;
                }
                return _toothLabelBorderBrush;
            }
            set
            {
                _toothLabelBorderBrush = value;
                foreach (int i in GetToothIdList())
                {
                    ToothLabel t = GetToothLabelByToothId(i.ToString());
                    if (t != null)
                    {
                        t.LabelBorderColor = _toothLabelBorderBrush;
                    }
                }
            }
        }
        #endregion

        #region ANTERIOR AND POSTERIOR TOOTH SETUP MACHINE

        /// <summary>
        /// Builds _toothList and applies positions and sizes from the arch description that
        /// ArchDescriptorProvider returns, where zero values keep what the markup set. Each tooth
        /// gets the click and mouse handlers and the Jaw back-reference, and its connector gets the
        /// shared checkedHandler.
        /// </summary>
        internal void InitializeToothControls()
        {
            // Creates a new dictionary on each call. The Add below throws on a repeated key, so
            // GetToothIdList must not return the same id twice.
            _toothList = new Dictionary<string, ToothControl>();

            // no complicated array lookups here cuz we'll be here all night...

            List<string> toothIds = GetToothIdList().ConvertAll<string>(id =>
            {
                return id.ToString();
            });
            ArchDescription archDescription = ArchDescriptorProvider.GetInstance();
            foreach (string toothId in toothIds)
            {
                // Ids the derived class cannot resolve to a control are skipped and never enter
                // _toothList.
                ToothControl tc = GetToothById(toothId);
                if (tc != null)
                {
                    ToothControlData toothControlData = archDescription[toothId];
                    // Only an exact (0,0) position is treated as unset. For example, Left 0 with
                    // Top 40 is applied and places the tooth at the left edge.
                    if (!(toothControlData.Left == 0 && toothControlData.Top == 0))
                    {
                        Canvas.SetLeft(tc, toothControlData.Left);
                        Canvas.SetTop(tc, toothControlData.Top);
                    }

                    // If either dimension is non-zero, both are applied, so Width 30 with Height 0
                    // sets Height to 0 as well.
                    if (toothControlData.ToothWidth != 0 || toothControlData.ToothHeight != 0)
                    {
                        tc.Width = toothControlData.ToothWidth;
                        tc.Height = toothControlData.ToothHeight;
                    }

                    // Label offsets are attached properties relative to the tooth, and
                    // GetMiddlePointOfTooth reads them back; an offset of (0,0) leaves them
                    // unchanged.
                    ToothLabel toothLabel = GetToothLabelByToothId(toothId);
                    if (toothLabel != null)
                        if (toothControlData.LabelLeft != 0 || toothControlData.LabelTop != 0)
                        {
                            ToothControl.SetLabelLeft(toothLabel, toothControlData.LabelLeft);
                            ToothControl.SetLabelTop(toothLabel, toothControlData.LabelTop);
                        }
                    _toothList.Add(toothId, tc);
                    // The handlers get the tooth id by dropping the first five characters of the
                    // control's Name, so that remainder has to equal toothId for their _toothList
                    // lookups to succeed.
                    tc.Click += new RoutedEventHandler(tc_Click);
                    tc.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(tc_MouseLeftButtonDown);
                    tc.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(tc_MouseLeftButtonUp);
                    tc.MouseEnter += new MouseEventHandler(tc_MouseEnter);
                    tc.MouseLeave += new MouseEventHandler(tc_MouseLeave);
                    tc.Jaw = this;
                    tc.PreviewMouseDown += new MouseButtonEventHandler(tc_MouseDown);
                    tc.PreviewMouseUp += new MouseButtonEventHandler(tc_MouseUp);
                    // Teeth equal to ToothServices.T13 or ToothServices.T21 get no connector
                    // events and no connector positioning here.
                    if (!ToothServices.T13.Equals(toothId) && !ToothServices.T21.Equals(toothId))
                    {
                        ConnectorControl connector = ConnectorForToothControl(toothId);
                        if (connector != null)
                        {
                            connector.Checked += checkedHandler;
                            connector.Unchecked += checkedHandler;
                        }

                        // The connector's position is applied under the same rule as the tooth's:
                        // only an exact (0,0) is treated as unset.
                        ConnectorInfo connectorInfo = archDescription.GetConnector(toothId);
                        if (connectorInfo != null)
                        {
                            if (!(connectorInfo.Left == 0 && connectorInfo.Top == 0))
                            {
                                Canvas.SetLeft(connector, connectorInfo.Left);
                                Canvas.SetTop(connector, connectorInfo.Top);
                            }
                        }
                    }
                }
            }
        }
        #endregion 
        #region DRAG DROP STUFF
        /// <summary>
        /// Write-only. It forwards to every tooth in _toothList, so it takes effect only after
        /// InitializeToothControls.
        /// </summary>
        public bool AllowDragDropCopyToothControl
        {
            set
            {
                foreach (ToothControl toothControl in _toothList.Values)
                    toothControl.AllowDragDropCopyToothControl = value;
            }
        }

        /// <summary>
        /// Write-only forward to every tooth, with the same dependency on _toothList as
        /// AllowDragDropCopyToothControl.
        /// </summary>
        public DragDropCopyToothControlHandler DragDropCopyToothControlHandler
        {
            set
            {
                foreach (ToothControl toothControl in _toothList.Values)
                    toothControl.DragDropCopyToothControlHandler = value;
            }
        }
        #endregion

        #region Connectors STUFF

        /// <summary>
        /// Our interface event pass through
        /// </summary>
        internal event ToothColorKeyChangedHandler ToothColorKeyChanged
        {
            // Attaches the handler to every tooth already in _toothList. If the dictionary does
            // not exist yet, the handler is only stored in ToothColorKeyChangedRef and no tooth
            // raises it to this subscriber.
            add
            {
                ToothColorKeyChangedRef = value;
                if (_toothList == null)
                    return;
                // a bit line crunchyframework here but attach the event to all our teeth
                foreach (ToothControl tc in _toothList.Values)
                    tc.ToothColorKeyChanged += value;
            }
            // Detaches the handler from each tooth; the stored reference is not cleared.
            remove
            {
                if (_toothList == null)
                    return;
                // a bit line crunchyframework her but remove the event from all our teeth
                foreach (ToothControl tc in _toothList.Values)
                    tc.ToothColorKeyChanged -= value;
            }
        }

        /// <summary>
        /// Runs the same IDCheck as the constructor, here on any bitness, then makes the jaw its
        /// own DataContext and gives every connector a touch adorner oriented along the arch.
        /// </summary>
        void AbstractJaw_Loaded(object sender, RoutedEventArgs e)
        {
            if (!DentalLCTSC.IDCheck())
            {
                System.Environment.Exit(0);
                return;
            }


            DataContext = this;

            foreach (int id in GetToothIdList())
            {
                ConnectorControl connector = ConnectorForToothControl(id.ToString());

                // Previous and next tooth numbers come from ToothServices; the angle below is
                // computed from their connectors only when both numbers are valid.
                int pid = ToothServices.TOOTH_NUMBER_PREV(id);

                int nid = ToothServices.TOOTH_NUMBER_NEXT(id);

                double angle = 0;
                // Ids ending in 1 get a fixed angle from the quadrant digit: 11 and 21 give 90,
                // while 31 and 41 give -90.
                if (id % 10 == 1)
                {
                    angle = (id / 10) > 2 ? -90 : 90;
                }
                else if (ToothServices.VALID_TOOTH_NUMBER(pid) && ToothServices.VALID_TOOTH_NUMBER(nid))
                {
                    ConnectorControl connectorP = ConnectorForToothControl(pid.ToString());
                    ConnectorControl connectorN = ConnectorForToothControl(nid.ToString());
                    //Compute the angle
                    Point p = new Point(Canvas.GetLeft(connectorP), Canvas.GetTop(connectorP));
                    Point n = new Point(Canvas.GetLeft(connectorN), Canvas.GetTop(connectorN));

                    // vPN runs from the previous connector to the next one. Turning it into (-y,
                    // x) rotates it 90 degrees, so it points across the arch at this tooth.
                    Vector vPN = new Vector(n.X - p.X, n.Y - p.Y);

                    Vector vY = new Vector(-vPN.Y, vPN.X);

                    // Vector.AngleBetween returns signed degrees in (-180, 180]. For example, p
                    // (0,0) and n (10,0) give vY (0,10) and AngleBetween -90, so angle is 450, the
                    // same direction as 90.
                    angle = 360 - Vector.AngleBetween(vY, new Vector(1, 0));
                }
                else if (id / 10 == 2)
                {
                    angle = 180;
                }
                else if (id / 10 == 3)
                {
                    angle = 180;
                }

                var connectorDragTouchablePortionShower = new ConnectorControlTouchAdorner(connector, angle); 
                connector.TryAddAdorner(connectorDragTouchablePortionShower);
            }
        }

        /// <summary>
        /// Raised from OnConnectorClicked. A handler can set Cancel on the args to have the
        /// connector's check state reverted.
        /// </summary>
        public event ConnectorClickedHandler ConnectorClicked;

        #endregion

        #region CLICK FUNCTIONS
        /// <summary>
        /// How thick should the text border show?
        /// </summary>
        public int TextBorderWidth
        {
            get { return _textBorderWidth; }
            // Zero and negative values are ignored, and the previous width stays.
            set { if (value > 0) { _textBorderWidth = value; } }
        }

        /// <summary>
        /// This parameter will ensure the aspect ratio of the overlays does not change when the control resizes.
        /// </summary>
        public bool ProportionalResclale
        {
            get { return _proportionalResclale; }
            set { _proportionalResclale = value; }
        }

        /// <summary>
        /// gets or sets the multiselection property
        /// </summary>
        internal bool MultiSelect
        {
            get { return _multiSelect; }
            set
            {
                // Any assignment, even of the current value, unmarks every selected tooth, empties
                // SelectedTeeth, zeroes SelectedTooth and raises SelectedTeethChanged.
                _multiSelect = value;
                // clear selections
                foreach (int i in _selectedTeeth)
                {
                    this[i.ToString()].Clicked = false;
                }
                _selectedTeeth.Clear();
                _selectedTooth = 0; // none
                SelectedTeethChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// While false, tc_MouseLeftButtonDown ignores presses; ClearSelection sets it back to
        /// true.
        /// </summary>
        internal bool ClickAllowed
        {
            get { return _clickAllowed; }
            set { _clickAllowed = value; }
        }
        /// <summary>
        /// retrieves the tooth wiht the given id
        /// </summary>
        /// <param name="s">the tooth id we need to get</param>
        /// <returns>the tooth wiht the given id</returns>
        public ToothControl this[string s]
        {
            get
            {
                // Uses the dictionary indexer, so an id not in _toothList throws
                // KeyNotFoundException rather than returning null.
                return _toothList[s];
            }
        }
        /// <summary>
        /// Gets or sets the selection mode of teeth
        ///</summary>
        [System.ComponentModel.Description("Gets or sets the selection mode of teeth")]
        public SelectionType SelectionMode
        {
            get { return _selMode; }
            set
            {
                // Same reset as MultiSelect; in addition, ToothReleased is raised even when
                // nothing was selected.
                _selMode = value;
                foreach (int i in _selectedTeeth)
                {
                    this[i.ToString()].Clicked = false;
                }
                _selectedTooth = 0;
                _selectedTeeth.Clear();
                SelectedTeethChanged?.Invoke(this, EventArgs.Empty);
                if (ToothReleased != null)
                    ToothReleased(this);

            }
        }
        /// <summary>
        /// Gets or sets the tooth number appearance mode of tooth
        ///</summary>
        [System.ComponentModel.Description("Gets or sets the tooth number appearance mode of tooth")]
        public ToothDisplayMode ToothNumberDisplayMode
        {
            get { return _toothDisplayMode; }
            set
            {
                // Pushes the mode to each id's control. Unlike the label setters there is no null
                // check, so every listed id must resolve through GetToothById.
                _toothDisplayMode = value;
                foreach (int i in GetToothIdList())
                {
                    GetToothById(i + "").ToothNumberDisplayMode = value;
                }
            }
        }
        /// <summary>
        /// Applies the given dental notation to all teeth
        /// </summary>
        /// <param name="notation"></param>
        internal void SetDentalNotation(DentalNotation notation)
        {
            // VisitorFactory picks a visitor for the notation, and each tooth applies it to itself
            // through AcceptVisitor.
            Visitor visitor = VisitorFactory.GetDentalNotationVisitor(notation);
            foreach (ToothControl toothControl in _toothList.Values)
                toothControl.AcceptVisitor(visitor);
        }
        /// <summary>
        /// Selects the tooth with the given id as if it was pressed
        /// </summary>
        /// <param name="toothId"></param>
        internal void SelectTooth(string toothId)
        {
            // Reuses the mouse-down handler. Passing null event args works because that handler
            // never reads e, and all of its guards (ClickAllowed, mode, existing selection) still
            // apply.
            ToothControl toothControl = GetToothById(toothId);
            tc_MouseLeftButtonDown(toothControl, null);
        }
        /// <summary>
        /// Given a tooth ID, returns the cooresponding ToothControl
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        internal virtual ToothControl GetToothById(string id)
        {
            // The base jaw has no teeth: it returns null here and an empty id list below, so the
            // loops in this class do nothing unless a derived class overrides both.
            return null;
        }
        /// <summary>
        /// Returns a list of all valid tooth ID's for this type of control (Upper, Lower)
        /// </summary>
        /// <returns></returns>
        internal virtual List<int> GetToothIdList()
        {
            return new List<int>();
        }
        /// <summary>
        /// Gets the selected tooth
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public int SelectedTooth
        { get { return _selectedTooth; } }
        /// <summary>
        /// Gets an array of selected teeth
        /// </summary>
        public List<int> SelectedTeeth
        { get { return _selectedTeeth; } }
        /// <summary>
        /// Fires when the Tooth is clicked.
        ///</summary>
        [System.ComponentModel.Description("Fires when the Tooth is clicked.")]
        public event ToothClickedHandler ToothClicked;
        public event ToothHoverHandler ToothHover;
        public event ToothReleasedHandler ToothReleased;
        public event ToothMouseDownHandler ToothMouseDown;
        public event ToothMouseUpHandler ToothMouseUp;
        /// <summary>
        /// Raised by every selection path, including resets that leave nothing changed.
        /// </summary>
        public event EventHandler SelectedTeethChanged;
        // faux press events
        internal void tc_Click(Object sender, RoutedEventArgs e)
        {
            // The tooth id is the control's Name after its first five characters; int.Parse throws
            // if that remainder is not numeric.
            int id = int.Parse(((ToothControl)sender).Name.Substring(5));
            if (ToothClicked != null)
                ToothClicked(new ToothEventArgs(id));
        }
        private void tc_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Same Name-to-id parse as tc_Click; the WPF mouse args are passed on together with
            // the id.
            int id = int.Parse(((ToothControl)sender).Name.Substring(5));
            if (ToothMouseUp != null)
                ToothMouseUp(new ToothMouseButtonEventArgs(id, e));
        }
        private void tc_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Same parse as tc_MouseUp, raising ToothMouseDown instead.
            int id = int.Parse(((ToothControl)sender).Name.Substring(5));
            if (ToothMouseDown != null)
                ToothMouseDown(new ToothMouseButtonEventArgs(id, e));
        }
        /// <summary>
        /// select or deselect teeth
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        internal void tc_MouseLeftButtonDown(Object sender, MouseButtonEventArgs e)
        {
            // In Clicked mode a press selects the tooth and the matching release clears it; in
            // Pressed mode a press toggles it. Example in single-select Pressed mode: pressing 14
            // selects it, pressing 15 unmarks 14 and selects 15, and pressing 15 again unmarks it,
            // sets SelectedTooth to 0 and raises ToothReleased.
            string name = ((ToothControl)sender).Name;
            // A blocked press returns before any state changes, so no event is raised.
            if (!_clickAllowed)
                return;
            if (!_multiSelect)
            {
                // In single-select Clicked mode, a press is ignored while another tooth is still
                // held.
                if (_selectedTooth > 0 && _selMode == SelectionType.Clicked)
                    return;
            }
            // This branch selects the tooth: always in Clicked mode, and in Pressed mode only when
            // the tooth is not yet marked.
            if (_selMode == SelectionType.Clicked || (_selMode == SelectionType.Pressed && !_toothList[name.Substring(5)].Clicked))
            {
                // In single-select mode the previous tooth is removed from the list and loses its
                // Clicked flag before the new one is marked.
                if (!_multiSelect && _selectedTooth != 0)
                {
                    _selectedTeeth.Remove(_selectedTooth);
                    _toothList[_selectedTooth.ToString()].Clicked = false;
                }
                _toothList[name.Substring(5)].Clicked = true;
                _selectedTooth = int.Parse(name.Substring(5));
                // In multi-select mode SelectedTooth follows the latest press while SelectedTeeth
                // keeps adding ids.
                _selectedTeeth.Add(int.Parse(name.Substring(5)));

            }
            else if (_selMode == SelectionType.Pressed)
            {
                if (_toothList[name.Substring(5)].Clicked)
                {
                    _toothList[name.Substring(5)].Clicked = false;
                    _selectedTooth = 0;
                    _selectedTeeth.Remove(int.Parse(name.Substring(5)));
                    if (ToothReleased != null)
                        ToothReleased(this);
                }
            }
            // Raised after every press that gets past the early returns, whether or not a branch
            // changed anything.
            SelectedTeethChanged?.Invoke(this, EventArgs.Empty);
        }
        /// <summary>
        /// Deselect teeth
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        internal void tc_MouseLeftButtonUp(Object sender, MouseButtonEventArgs e)
        {
            string name = ((ToothControl)sender).Name;
            // Only Clicked mode reacts to the release, undoing the press; in Pressed mode the
            // selection stays.
            if (_selMode == SelectionType.Clicked)
            {
                _toothList[name.Substring(5)].Clicked = false;
                // SelectedTooth goes to 0 even in multi-select mode, where other teeth can still
                // be listed in SelectedTeeth.
                _selectedTooth = 0;
                _selectedTeeth.Remove(int.Parse(name.Substring(5)));
                SelectedTeethChanged?.Invoke(this, EventArgs.Empty);
                if (ToothReleased != null)
                    ToothReleased(this);

            }
        }
        /// <summary>
        /// Mouse Entered Tooth
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        internal void tc_MouseEnter(Object sender, MouseEventArgs e)
        {
            // Sets the hover mark when the id is in _toothList, and otherwise shows a message box
            // with the control's Name. ToothHover is raised in both cases.
            string name = ((ToothControl)sender).Name;
            if (_toothList.ContainsKey(name.Substring(5)))
            {
                _toothList[name.Substring(5)].MouseOver = true;
            }
            else
            {
                MessageBoxResult mbr = MessageBox.Show(name + " not in our list");
            }
            if (ToothHover != null)
                ToothHover(new ToothEventArgs(int.Parse(name.Substring(5))));
        }
        /// <summary>
        /// Mouse Leave Tooth
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        internal void tc_MouseLeave(Object sender, MouseEventArgs e)
        {
            // Clears the hover mark set by tc_MouseEnter and raises no event.
            string name = ((ToothControl)sender).Name;
            if (_toothList.ContainsKey(name.Substring(5)))
            {
                _toothList[name.Substring(5)].MouseOver = false;
            }
            else
            {
                MessageBoxResult mbr = MessageBox.Show(name + " not in our list");
            }
        }

        /// <summary>
        /// Unmarks every tooth, not only those in SelectedTeeth, then empties the list, zeroes
        /// SelectedTooth and allows clicks again.
        /// </summary>
        internal void ClearSelection()
        {
            if (_toothList != null)
            {
                foreach (ToothControl tc in _toothList.Values)
                {
                    tc.Clicked = false;
                    tc.Clicked = false;
                }
            }
            if (_selectedTeeth != null)
            {
                _selectedTeeth.Clear();
                SelectedTeethChanged?.Invoke(this, EventArgs.Empty);
            }
            _selectedTooth = 0;
            _clickAllowed = true;
        }
        /// <summary>
        /// Handles both Checked and Unchecked, and reads a null IsChecked as false. The center
        /// connector sets the state on CenterLeft and CenterRight, which derived jaws supply; any
        /// other connector maps by its name to one tooth and reports a pair of tooth ids.
        /// </summary>
        private void connector_Checked(object sender, RoutedEventArgs e)
        {
            ConnectorControl connector = sender as ConnectorControl;
            // Any sender that is not a ConnectorControl is rejected with InvalidCastException.
            if (connector == null)
                throw new InvalidCastException("sender");

            string connectorName = connector.Name;

            bool isChecked = connector.IsChecked.HasValue ? connector.IsChecked.Value : false;
            ConnectorEventArgs ce = null;
            if (connectorName == "connCenter")
            {
                CenterLeft.SetConnectorSelectionState(isChecked);
                CenterRight.SetConnectorSelectionState(isChecked);
                ce = new ConnectorEventArgs(CenterLeft.ToothId, CenterRight.ToothId, connector, isChecked);
            }
            else
            {
                int firstToothDigit = Convert.ToInt32(connectorName[8].ToString());
                // Connector names follow the pattern "toothCon{q}_{p}": index 8 is the quadrant
                // and index 10 the position, skipping the underscore at 9. For "toothCon1_3"
                // this reads 1 and 3, so the tooth is 13.
                int secondToothDigit = Convert.ToInt32(connectorName[10].ToString());
                ToothControl t = GetToothById(string.Format("{0}{1}", firstToothDigit, secondToothDigit));
                if (t == null)
                    throw new IndexOutOfRangeException("Connector was not instantiated properly and the name didn't parse the tooth numbers properly.");

                t.SetConnectorSelectionState(isChecked);

                // For "toothCon1_3" the pair is ("12", t.ToothId): the first id is built from the
                // parsed digits with the position lowered by one.
                ce = new ConnectorEventArgs(string.Format("{0}{1}", firstToothDigit, secondToothDigit - 1), t.ToothId, connector, isChecked);
            }
            ce.Jaw = this;
            ce.Connector = connector;
            // When OnConnectorClicked reverts a cancelled change, that revert fires this handler
            // again. In that second pass the flag is consumed instead of ConnectorClicked being
            // raised a second time.
            if (!cancelFlag)
                OnConnectorClicked(ce);
            else cancelFlag = false;
        }
        /// <summary>
        /// True only between a cancelled ConnectorClicked and the re-entrant Checked or Unchecked
        /// call that its revert triggers.
        /// </summary>
        private bool cancelFlag;
        protected void OnConnectorClicked(ConnectorEventArgs e)
        {
            if (ConnectorClicked != null)
            {
                ConnectorClicked(e);
                // The flag is set before the flip because changing IsChecked raises Checked or
                // Unchecked synchronously, which re-enters connector_Checked. A null IsChecked
                // ends up false after the flip.
                if (e.Cancel)
                {
                    cancelFlag = true;
                    e.Connector.IsChecked = !(e.Connector.IsChecked ?? true);
                }
            }
        }
        protected virtual ToothControl CenterLeft { get { return null; } }

        protected virtual ToothControl CenterRight { get { return null; } }
        #endregion
        #region UPPER /LOWER SPECIFIC

        /// <summary>
        /// Derived jaws map a tooth id to its connector. The connector helpers below null-check the
        /// result and do nothing when it is null, as it always is in the base.
        /// </summary>
        internal virtual ConnectorControl ConnectorForToothControl(string toothId)
        {
            return null;
        }

        protected virtual bool IsMiddleTooth(string toothId)
        {
            return false;
        }

        protected virtual string CounterpartTooth(string toothId)
        {
            return null;
        }


        /// <summary>
        /// For a tooth an override reports as middle, the tooth returned by CounterpartTooth also
        /// gets the enabled state. This tooth's own connector is then shown or hidden, and Hidden
        /// keeps its layout space, unlike Collapsed.
        /// </summary>
        internal void SetConnectorEnabledForTooth(string toothId, bool state)
        {
            if (IsMiddleTooth(toothId))
                GetToothById(CounterpartTooth(toothId)).SetConnectorEnabledState(state);

            ConnectorControl connector = ConnectorForToothControl(toothId);
            if (connector != null)
                connector.Visibility = state ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// Once InitializeToothControls has attached checkedHandler, a change made here reaches
        /// ConnectorClicked the same way a user click does; assigning the current value raises
        /// nothing.
        /// </summary>
        internal void SetConnectorStateForTooth(string toothId, bool state)
        {
            ConnectorControl connector = ConnectorForToothControl(toothId);
            if (connector != null)
                connector.IsChecked = state;
        }

        /// <summary>
        /// Locks the connector and sets its message, title and lock color. The Color overload
        /// without a title forwards here with a null title.
        /// </summary>
        internal void SetConnectorLock(string toothId, string message, string title, Color c)
        {
            ConnectorControl connector = ConnectorForToothControl(toothId);
            if (connector != null)
            {
                connector.IsLocked = true;
                connector.LockMessage = message;
                connector.LockMessageTitle = title;
                connector.ColorLockedState = c;
            }
        }

        internal void SetConnectorLock(string toothId, string message, Color c)
        {
            SetConnectorLock(toothId, message, null, c);
        }

        /// <summary>
        /// Same as the color overload but leaves ColorLockedState as it was; the message-only
        /// overload forwards here with a null title.
        /// </summary>
        internal void SetConnectorLock(string toothId, string message, string title)
        {
            ConnectorControl connector = ConnectorForToothControl(toothId);
            if (connector != null)
            {
                connector.IsLocked = true;
                connector.LockMessage = message;
                connector.LockMessageTitle = title;
            }
        }

        internal void SetConnectorLock(string toothId, string message)
        {
            SetConnectorLock(toothId, message, (string)null);
        }

        internal void ClearConnectorsToolTip()
        {
            foreach (int id in GetToothIdList())
            {
                ConnectorControl connector = ConnectorForToothControl(id.ToString() ?? "");
                if (connector != null)
                    connector.ToolTip = null;
            }
        }

        /// <summary>
        /// Puts the same tooltip on every tooth's connector; ClearConnectorsToolTip sets them all
        /// back to null.
        /// </summary>
        internal void SetConnectorsToolTip(string tooltip)
        {
            foreach (int id in GetToothIdList())
            {
                SetConnectorToolTip(id.ToString() ?? "", tooltip);
            }
        }

        /// <summary>
        /// Returns null when there is no connector or when its ToolTip is not a string, for example
        /// a tooltip set as a UI element.
        /// </summary>
        internal string GetConnectorToolTip(string toothId)
        {
            ConnectorControl connector = ConnectorForToothControl(toothId);
            if (connector == null)
                return null;
            return connector.ToolTip as string;
        }

        internal void SetConnectorToolTip(string toothId, string toolTip)
        {
            ConnectorControl connector = ConnectorForToothControl(toothId);
            if (connector != null)
                connector.ToolTip = toolTip;
        }

        /// <summary>
        /// Unlocks the connector and clears its message and color; LockMessageTitle keeps its last
        /// value.
        /// </summary>
        internal void ClearLock(string toothId)
        {
            ConnectorControl connector = ConnectorForToothControl(toothId);
            if (connector != null)
            {
                connector.IsLocked = false;
                connector.LockMessage = string.Empty;
                connector.ColorLockedState = Colors.Transparent;
            }
        }



        internal virtual string GetMesialToothIdForTooth(string ToothId)
        {
            return null;
        }

        internal virtual string GetDistalToothIdForTooth(string ToothId)
        {
            return null;
        }

        #endregion

        #region LAYOUT

        // undo potentially set defaults
        public void ResetToDefault()
        {
            // Resets each tooth and its label border, then clears the cached border brush and
            // every connector tooltip. Unlike the connector, the tooth is not null-checked, so
            // every id must resolve.
            foreach (string id in GetToothIdList().ConvertAll<string>((v) => v.ToString()))
            {
                ToothControl t = GetToothById(id);
                ConnectorControl c = ConnectorForToothControl(id);
                if (c != null)
                {
                    // checkedHandler is detached while the tooth resets, so any Checked or
                    // Unchecked raised during ResetControl does not reach connector_Checked and
                    // raise ConnectorClicked. It is reattached right after.
                    c.Checked -= checkedHandler;
                    c.Unchecked -= checkedHandler;
                }
                t.ResetControl();
                if (c != null)
                {
                    c.Checked += checkedHandler;
                    c.Unchecked += checkedHandler;
                }
                ToothLabel l = GetToothLabelByToothId(id);
                if (l != null)
                    l.LabelBorderColor = ToothSelectionControl.DEFAULT_BRUSH_FOR_TOOTH_LABEL;
            }
            // Clearing the cache makes ToothLabelBorderBrush read the first label again, which now
            // holds the default brush.
            _toothLabelBorderBrush = null;

            ClearConnectorsToolTip();
        }


        public virtual Point LeftAnchorLegend { get { return new Point(); } }
        public virtual Point RightAnchorLegend { get { return new Point(); } }

        /// <summary>
        /// Returns the centre of the tooth's label in canvas coordinates: tooth position plus label
        /// offset plus half the label's size. For example, a tooth at (100,50) with offset (10,20)
        /// and a 30x40 label gives (125,90).
        /// </summary>
        public Point GetMiddlePointOfTooth(string toothId)
        {
            ToothControl toothControl = GetToothById(toothId);
            double x = Canvas.GetLeft(toothControl);
            double y = Canvas.GetTop(toothControl);
            UserControl userControl = FindName("l" + toothId) as UserControl;
            double labelX = ToothControl.GetLabelLeft(userControl);
            double labelY = ToothControl.GetLabelTop(userControl);
            bool collapsed = false;
            // A Collapsed element has no layout size, so it is made Hidden and laid out to get
            // ActualWidth and ActualHeight, then collapsed again.
            if (userControl.Visibility == Visibility.Collapsed)
            {
                userControl.Visibility = Visibility.Hidden;
                userControl.UpdateLayout();
                collapsed = true;
            }
            Point p = new Point(x + labelX + (userControl.ActualWidth / 2), y + labelY + (userControl.ActualHeight / 2));
            if (collapsed)
            {
                userControl.Visibility = Visibility.Collapsed;
            }
            return p;
        }

        /// <summary>
        /// Returns the label's border brush, or null when the tooth has no label.
        /// </summary>
        public Brush GetBrushForToothLabel(string toothId)
        {
            Brush brush = null;
            ToothLabel toothLabel = GetToothLabelByToothId(toothId);

            if (toothLabel != null)
            {
                return toothLabel.LabelBorderColor;
            }

            return brush;
        }

        public void SetBrushForToothLabel(string toothId, Brush brush)
        {
            ToothLabel toothLabel = GetToothLabelByToothId(toothId);

            if (toothLabel != null)
            {
                toothLabel.LabelBorderColor = brush;
            }
        }

        /// <summary>
        /// Labels are looked up by the name "l" + tooth id in this control's name scope. A missing
        /// name gives null, and the cast throws if the name belongs to something other than a
        /// ToothLabel.
        /// </summary>
        public ToothLabel GetToothLabelByToothId(string toothId)
        {
            return (ToothLabel)FindName("l" + toothId);
        }
        #endregion
        #region DISPOSABLE
        bool disposed = false;

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs once, and later calls return at once. With disposing true it disposes each
        /// connector and tooth control the derived class resolves; with false it only sets the
        /// flag.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
                return;
            if (disposing)
            {
                var toothIdList = GetToothIdList();
                ConnectorControl connector = null;
                string toothId = null;
                ToothControl t = null;
                foreach (int ntoothId in toothIdList)
                {
                    toothId = ntoothId.ToString() ?? "";
                    connector = ConnectorForToothControl(toothId);
                    if (connector != null)
                        connector.Dispose();
                    t = GetToothById(toothId);
                    if (t != null)
                        t.Dispose();
                }
            }
            disposed = true;
        }
        #endregion
    }
}
