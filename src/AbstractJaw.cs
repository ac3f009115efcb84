/*
 * Serves as the base control for one dental arch, where derived jaws supply the tooth ids, tooth
 * controls, connectors and center teeth through virtual members that here return null or an empty
 * list. InitializeToothControls fills _toothList, places teeth, labels and connectors from
 * ArchDescriptorProvider, and wires the mouse and click handlers; members that walk _toothList
 * need it to have run first. The mouse handlers keep the shared selection state in _selectedTooth
 * and _selectedTeeth according to SelectionMode and MultiSelect, and raise the tooth events.
 * Connector Checked and Unchecked both go through connector_Checked to ConnectorClicked, where a
 * handler can cancel and the toggle is reverted. Label appearance properties push their value onto
 * every ToothLabel found by the name "l" plus the id.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using DentalConfig;
using WPFToothSelectionControlv2.Utils.Visitors;
using WPFToothSelectionControlv2.Utils;
using System.Windows.Media;
using System.Linq;
using System.Windows.Input;
using System.Windows;
using DentalGUIHelper;
using exoScanManager;

#pragma warning disable 1591

namespace WPFToothSelectionControlv2
{  internal class AbstractJaw: UserControl, IDisposable
   { private double _labelFontSize = 0;
      /// <summary>
      /// In a 64-bit process (IntPtr.Size is 8) the process exits when DentalLCTSC.IDCheck returns
      /// false; Loaded repeats the check for any bitness.
      /// </summary>
      public AbstractJaw()
      { if (IntPtr.Size == 8) //only available for *x64 and *X64 architecture
            if (!DentalLCTSC.IDCheck()) Environment.Exit(0);
         this.LabelFontSize = 70;
         // One delegate instance is kept so ResetToDefault can unsubscribe and resubscribe exactly
         // the handler attached in InitializeToothControls.
         this.checkedHandler= new System.Windows.RoutedEventHandler(this.connector_Checked);
         this.Loaded += new System.Windows.RoutedEventHandler(AbstractJaw_Loaded);
      }

      /// <summary>
      /// The setter stores the value and copies it to the label of each id from GetToothIdList; ids
      /// without a label are skipped. With the base GetToothIdList, which returns an empty list,
      /// only the field changes.
      /// </summary>
      public double LabelFontSize
      { get { return _labelFontSize; }
         set
            { _labelFontSize = value;
               List<int> lstToothId = this.GetToothIdList();
               if (lstToothId != null)
               { foreach (int toothId in lstToothId)
                  { ToothLabel tl = this.GetToothLabelByToothId(toothId + "");
                     if (tl != null) { tl.FontSize = this._labelFontSize; }
                  }
               }
            }
      }
      private int _toothNumberBorderThickness = 0;
      /// <summary>
      /// Works like LabelFontSize, but writes the value to each label's StrokeThickness.
      /// </summary>
      public int ToothNumberBorderThickness
      { get { return _toothNumberBorderThickness; }
         set
            { _toothNumberBorderThickness = value;
               List<int> lstToothId = this.GetToothIdList();
               if (lstToothId != null)
               { foreach (int toothId in lstToothId)
                  { ToothLabel tl = this.GetToothLabelByToothId(toothId + "");
                     if (tl != null) { tl.StrokeThickness = this._toothNumberBorderThickness; }
                  }
               }
            }
      }
      Brush _toothLabelBrush = null;
      /// <summary>
      /// The getter reads LabelColor from the label of the first listed id once and then caches it,
      /// so later direct changes to that label are not seen. An empty id list makes First throw
      /// InvalidOperationException, and a missing label gives a NullReferenceException. The setter
      /// writes the brush to every existing label.
      /// </summary>
      public Brush ToothLabelBrush
      { get
          { if (_toothLabelBrush == null)
             { _toothLabelBrush = ((ToothLabel)this.
                     GetToothLabelByToothId(this.GetToothIdList().First() + "")).LabelColor;
             }
            return _toothLabelBrush;
          } 
         set { _toothLabelBrush = value;
	            foreach (int toothId in this.GetToothIdList())
	            { ToothLabel tl = this.GetToothLabelByToothId(toothId + "");
	               if (tl != null) { tl.LabelColor = this._toothLabelBrush; }
	               }
              }
      }
      Brush _toothLabelBorderBrush = null;
      /// <summary>
      /// Cached the same way as ToothLabelBrush, but from LabelBorderColor; ResetToDefault clears
      /// the cache so the next read takes the first label's border again.
      /// </summary>
      public Brush ToothLabelBorderBrush
      { get
          { if (_toothLabelBorderBrush == null)
             { _toothLabelBorderBrush = ((ToothLabel)this.GetToothLabelByToothId(this.GetToothIdList().First() + "")).LabelBorderColor;
             }
            return _toothLabelBorderBrush;
          }
          set { _toothLabelBorderBrush = value;
	            foreach (int toothId in this.GetToothIdList())
               { ToothLabel tl = this.GetToothLabelByToothId(toothId + "");
	               if (tl != null) { tl.LabelBorderColor = this._toothLabelBorderBrush; }
               }
            }
      }
      /// <summary>
      /// Rebuilds _toothList from scratch, keyed by the id as a string such as "23". Ids with no
      /// tooth control are skipped entirely, so they get no handlers, no dictionary entry and no
      /// connector setup.
      /// </summary>
      internal void InitializeToothControls()
      {  this._toothList = new System.Collections.Generic.Dictionary<string, ToothControl>();
         foreach(string tooth in this.GetToothIdList().ConvertAll<string>(id => id.ToString()))
         { ToothControl tc = this.GetToothById(tooth);
            if (tc != null)
            { 
               Utils.ToothControlData data = ArchDescriptorProvider.GetInstance()[tooth];
               // A 0/0 pair means "not given" and keeps the position from the markup; only both
               // values being zero skips it, so Left 0 with Top 15 is still applied.
               if (!(data.Left == 0 && data.Top == 0))
                  { Canvas.SetLeft(tc, data.Left);
                     Canvas.SetTop(tc, data.Top);
                  }
               // The same both-zero rule applies to the size: width 0 with height 40 still sets
               // both.
               if (!(data.ToothWidth == 0 && data.ToothHeight == 0))
                  { tc.Width = data.ToothWidth;
                     tc.Height = data.ToothHeight;
                  }
               //ToothLabel
               WPFToothSelectionControlv2.ToothLabel tl = this.GetToothLabelByToothId(tooth);
               if (tl != null)
               { if (!(data.LabelLeft == 0 && data.LabelTop == 0))
                     { ToothControl.SetLabelLeft(tl, data.LabelLeft);
                        ToothControl.SetLabelTop(tl, data.LabelTop);
                     }
               }
               { tc.MouseEnter += tc_MouseEnter;
                  tc.MouseLeave += tc_MouseLeave;
                  // Dictionary.Add throws ArgumentException on a repeated key, so GetToothIdList
                  // must not contain an id twice.
                  this._toothList.Add(tooth, tc);
                  tc.Click += tc_Click;
                  // Gives each tooth control a back reference to the jaw that owns it.
                  tc.Jaw = this;

                  // Preview events tunnel, so these handlers run before the tooth control's own
                  // bubbling mouse handlers.
                  tc.PreviewMouseDown += tc_MouseDown;
                  tc.PreviewMouseUp += tc_MouseUp;
                  tc.PreviewMouseLeftButtonDown += tc_MouseLeftButtonDown;
                  tc.PreviewMouseLeftButtonUp += tc_MouseLeftButtonUp;
             }
               // "21" and "31" share connCenter with "11" and "41", which hook and place it once.
               if (!"21".Equals(tooth) && !"31".Equals(tooth))
               { ConnectorControl connector = ((AbstractJaw)this).ConnectorForToothControl(tooth);
                  // Each connector found gets the same handler for both Checked and Unchecked, so
                  // connector_Checked reads IsChecked to tell them apart.
                  if (connector != null)
                  {  connector.Checked += this.checkedHandler;
                     connector.Unchecked += this.checkedHandler;
                  }
                  // The connector position uses the same both-zero rule as the teeth.
                  ConnectorInfo connInfo = ArchDescriptorProvider.GetInstance().GetConnector(tooth);
                     if (connInfo != null)
                  {  if (!(connInfo.Left == 0 && connInfo.Top == 0))
                        { Canvas.SetLeft(connector, connInfo.Left);
                           Canvas.SetTop(connector, connInfo.Top);
                        }
                  }
               }
              }
         }
      }
      /// <summary>
      /// Write-only fan-out to every tooth control; this needs InitializeToothControls first,
      /// because _toothList is null before that.
      /// </summary>
      public bool AllowDragDropCopyToothControl
      { set
         { foreach (ToothControl tc in this._toothList.Values)
            { tc.AllowDragDropCopyToothControl = value; }
         }
      }
      public DragDropCopyToothControlHandler DragDropCopyToothControlHandler
      { set
         { foreach (ToothControl tc in this._toothList.Values)
            { tc.DragDropCopyToothControlHandler = value; }
         }
      }

      private void AbstractJaw_Loaded(Object sender, RoutedEventArgs e)
    {
      if (!DentalLCTSC.IDCheck()) Environment.Exit(0);
      // Pointing DataContext at itself lets bindings in the markup resolve against this control's
      // own properties.
      this.DataContext = this;
      //Adorners
      foreach (int toothId in GetToothIdList())
      {
        ConnectorControl ctl = this.ConnectorForToothControl($"{toothId}");
        // For each id a touch adorner is attached to its connector with an angle in degrees,
        // picked by one of three cases below.
        int prevId = ToothServices.TOOTH_NUMBER_PREV(toothId);
        int nextId = ToothServices.TOOTH_NUMBER_NEXT(toothId);

        double toothVariance = 0;
        // Ids ending in 1 (the central teeth): an id with quadrant above 2 gets -90 and the rest
        // get 90. For example, 31 / 10 = 3 gives -90 and 21 / 10 = 2 gives 90.
        if (toothId % 10 == 1)
        {
          toothVariance = toothId / 10 > 2 ? (-90) : (90);
        }
        else if ((ToothServices.VALID_TOOTH_NUMBER(prevId) && ToothServices.VALID_TOOTH_NUMBER(nextId)))
        {
          // When both neighbours are valid, the angle follows the arch: take the vector from the
          // previous connector to the next one and rotate it a quarter turn to (-y, x).
          ConnectorControl ctlprev = ConnectorForToothControl($"{prevId}");
          ConnectorControl ctlNext = ConnectorForToothControl($"{nextId}");
          Point p = new Point(Canvas.GetLeft(ctlprev), Canvas.GetTop(ctlprev));
          Point p1 = new Point(Canvas.GetLeft(ctlNext), Canvas.GetTop(ctlNext));
          Vector vector = new Vector(p1.X - p.X, p1.Y - p.Y);
          Vector vec2 = new Vector(-vector.Y, vector.X);
          // Worked example: previous at (0,0) and next at (10,0) give vector (10,0) and vec2
          // (0,10). AngleBetween((0,10),(1,0)) is -90, so toothVariance = 360 - (-90) = 450.
          toothVariance = 360 - Vector.AngleBetween(vec2, new Vector(1, 0));
        }
        else
        {
          // When a neighbour is not a valid tooth number, quadrants 2 and 3 get 180 and any other
          // quadrant keeps 0.
          if (toothId / 10 == 2)
          {
            toothVariance = 180;
          }
          else if (toothId / 10 == 3)
          {
            toothVariance = 180;
          }
        }

        ConnectorControlTouchAdorner adorner = new ConnectorControlTouchAdorner(ctl, toothVariance);
        ctl.TryAddAdorner<ConnectorControlTouchAdorner>(adorner);
      }
    }

    /// <summary>
    /// Add stores the latest handler in ToothColorKeyChangedRef, replacing any earlier one, and
    /// subscribes it on every tooth control. Remove unsubscribes it from the controls. Before
    /// InitializeToothControls, add only stores the handler and remove does nothing.
    /// </summary>
    internal event ToothColorKeyChangedHandler ToothColorKeyChanged
      {  add
            { this.ToothColorKeyChangedRef = value;
               if (this._toothList == null) return;
               foreach (ToothControl tc in this._toothList.Values)
               { tc.ToothColorKeyChanged += value; }
            }
         remove
         { if (this._toothList == null) return;
            foreach (ToothControl tc in this._toothList.Values)
            {  tc.ToothColorKeyChanged -= value;
            }
         }
      }
      private WPFToothSelectionControlv2.ToothColorKeyChangedHandler ToothColorKeyChangedRef;

      public event ConnectorClickedHandler ConnectorClicked;


      private int _textBorderWidth = 2;
      /// <summary>
      /// Values of 0 or less are ignored and the previous width is kept.
      /// </summary>
      public int TextBorderWidth { get { return _textBorderWidth; } set { if (value > 0) { _textBorderWidth = value; } } }
      private bool _proportionalResclale;
      public bool ProportionalResclale { get { return _proportionalResclale; } set { _proportionalResclale = value; } }
      private bool _multiSelect;
      /// <summary>
      /// Any assignment, even of the same value, clears the selection: each selected tooth is
      /// unclicked through the indexer, SelectedTooth becomes 0 and SelectedTeethChanged is raised.
      /// An id missing from _toothList makes the indexer throw.
      /// </summary>
      internal bool MultiSelect
      {
         get { return _multiSelect; }
         set
         {
            _multiSelect = value;
            //Reset Selection:
            foreach (int select_tooth in _selectedTeeth)
            {
               this[select_tooth + ""].Clicked = false;
            }
            _selectedTeeth.Clear();
            _selectedTooth = 0;
            SelectedTeethChanged?.Invoke(this, new EventArgs());
         }
      }
      private bool _clickAllowed = true;
      internal bool ClickAllowed
      {
         get { return _clickAllowed; }
         set { _clickAllowed = value; }
      }
      internal System.Collections.Generic.Dictionary<string, ToothControl> _toothList;

      #region Accessors
      /// <summary>
      /// Looks up by id string such as "11"; an unknown id throws KeyNotFoundException, and
      /// _toothList must be built first.
      /// </summary>
      public ToothControl this[string s]
      {
         get
         {
            return this._toothList[s];
         }
      }

      private SelectionType _selMode;
      [System.ComponentModel.Description("Gets or sets the selection mode of teeth")]
      public SelectionType SelectionMode
      {
         get
         {
            return _selMode;
         }
         // Resets the selection like MultiSelect does, then also raises ToothReleased, even when
         // nothing was selected.
         set
         {
            this._selMode = value;
            //Reset Selection:
            foreach (int select_tooth in _selectedTeeth)
            {
               this[select_tooth + ""].Clicked = false;
            }
            _selectedTooth = 0;
            _selectedTeeth.Clear();
            SelectedTeethChanged?.Invoke(this, new EventArgs());
            if (ToothReleased != null) ToothReleased(this);
         }
      }
      private ToothDisplayMode _toothDisplayMode;
      [System.ComponentModel.Description("Gets or sets the tooth number appearance mode of tooth")]
      public ToothDisplayMode ToothNumberDisplayMode
      {
         get
         {
            return _toothDisplayMode;
         }
         set
         {
            this._toothDisplayMode = value;
            // GetToothById must return a control for every listed id here, because a null result
            // throws NullReferenceException.
            foreach (int tooth_id in GetToothIdList())
            {
               GetToothById(tooth_id + "").ToothNumberDisplayMode = value;
            };
         }
      }
      private bool _decreaseToothSizeWhenClicked = true;
      public bool DecreaseToothSizeWhenClicked
      {
        get
        {
          return this._decreaseToothSizeWhenClicked;
        }
          set
        {
           // An unchanged value returns early, so the loop over the controls only runs on a real
           // change.
           if(this._decreaseToothSizeWhenClicked == value)
           return;
          this._decreaseToothSizeWhenClicked = value;
          foreach (KeyValuePair<string, ToothControl> pair in this._toothList)
          {
            pair.Value.DecreaseSizeWhenClicked = this._decreaseToothSizeWhenClicked;
          }
        }
      }

      /// <summary>
      /// Holds the number of the tooth selected last, or 0 when none is selected or the last one
      /// was released.
      /// </summary>
      private int _selectedTooth;
      [System.ComponentModel.Browsable(false)]
      public int SelectedTooth
      {
         get { return _selectedTooth; }
      }

      private System.Collections.Generic.List<int> _selectedTeeth = new System.Collections.Generic.List<int>();
      /// <summary>
      /// Returns the live list itself, so changes made by callers skip SelectedTeethChanged and can
      /// leave the tooth controls' Clicked flags out of step.
      /// </summary>
      public System.Collections.Generic.List<int> SelectedTeeth
      {
         get { return _selectedTeeth; }
      }
      #endregion

      #region Events
      [System.ComponentModel.Description("Fires when the Tooth is clicked.")]
      public event ToothClickedHandler ToothClicked;

      public event ToothHoverHandler ToothHover;

      public event ToothReleasedHandler ToothReleased;

      public event ToothMouseDownHandler ToothMouseDown;
      public event ToothMouseUpHandler ToothMouseUp;

      public event System.EventHandler SelectedTeethChanged;
      #endregion

      internal void SetDentalNotation(DentalConfig.DentalNotation notation)
      {  Visitor visitor = VisitorFactory.GetDentalNotationVisitor(notation);
         foreach (ToothControl item in this._toothList.Values)
         { item.AcceptVisitor(visitor);
         }
      }

      /// <summary>
      /// Simulates a left press by calling the press handler with null event args; that handler
      /// never reads them, so ClickAllowed and the selection-mode rules apply just as they do for a
      /// real click.
      /// </summary>
      internal void SelectTooth(String toothId)
      { ToothControl tc = this.GetToothById(toothId);
         this.tc_MouseLeftButtonDown(tc, null);
      }
      // To be overridden
      internal virtual ToothControl GetToothById(string id) { return null; }

      // To be overridden
      internal virtual System.Collections.Generic.List<int> GetToothIdList() { return new System.Collections.Generic.List<int>(); }

      #region Event handlers for the ToothControls
      internal void tc_Click(object sender, System.Windows.RoutedEventArgs e)
      { // Call ToothClicked if it has been defined
         // Tooth control names are a five-character prefix followed by the id, so Substring(5)
         // gives the tooth number, for example 23. A name that does not end in digits makes
         // int.Parse throw FormatException.
         int toothNumber = int.Parse(((ToothControl)sender).Name.Substring(5));
         if (ToothClicked != null) ToothClicked(new ToothEventArgs(toothNumber));
      }

      private void tc_MouseUp(object sender, MouseButtonEventArgs e)
      {
         int toothNumber = int.Parse(((ToothControl)sender).Name.Substring(5));

         if (ToothMouseUp != null)
            ToothMouseUp(new ToothMouseButtonEventArgs(toothNumber, e));
      }

      private void tc_MouseDown(object sender, MouseButtonEventArgs e)
      {
         int toothNumber = int.Parse(((ToothControl)sender).Name.Substring(5));

         if (ToothMouseDown != null)
            ToothMouseDown(new ToothMouseButtonEventArgs(toothNumber, e));
      }

      /// <summary>
      /// Main selection logic, run on every left press. Worked example in Pressed mode without
      /// MultiSelect: with 11 selected, pressing 12 unclicks 11 and leaves [12] with SelectedTooth
      /// 12; pressing 12 again empties the list, sets SelectedTooth to 0 and raises ToothReleased.
      /// With MultiSelect, pressing 11 then 12 gives [11,12]; pressing 11 again leaves [12] but
      /// sets SelectedTooth to 0.
      /// </summary>
      internal void tc_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
      {
         String toothId = ((ToothControl)sender).Name;

         if (!_clickAllowed)
         {
            return;
         }

         // In Single mode without MultiSelect, a press is ignored while another tooth is still
         // held; the release handler clears it.
         if (!this.MultiSelect && this.SelectedTooth > 0 &&
                 this.SelectionMode == SelectionType.Single)
            return;

         // This branch selects: in Single mode always, in Pressed mode only when the tooth is not
         // clicked yet. If no branch matches, only SelectedTeethChanged is raised.
         if (this.SelectionMode == SelectionType.Single ||
             (this.SelectionMode == SelectionType.Pressed && !this._toothList[toothId.Substring(5)].Clicked))
         {
            if (!this.MultiSelect && this.SelectedTooth != 0)
            { bool operatingResult = this.SelectedTeeth.Remove(this.SelectedTooth);
               this._toothList[this.SelectedTooth.ToString()].Clicked = false;
            }
            this._toothList[toothId.Substring(5)].Clicked = true;
            this._selectedTooth = int.Parse(toothId.Substring(5));
            this._selectedTeeth.Add(int.Parse(toothId.Substring(5)));
         }
         else if (this.SelectionMode == SelectionType.Pressed && this._toothList[toothId.Substring(5)].Clicked)
         {
            this._toothList[toothId.Substring(5)].Clicked = false;
            this._selectedTooth = 0;

            bool operatingResult = this._selectedTeeth.Remove(int.Parse(toothId.Substring(5)));

            if (this.ToothReleased != null) this.ToothReleased(this);
         }
         this.SelectedTeethChanged?.Invoke(this, new EventArgs());
      }

      /// <summary>
      /// Only Single mode reacts, so a tooth stays selected only while the button is held.
      /// ClickAllowed is not checked here, so a release still clears the tooth.
      /// SelectedTeethChanged is raised before ToothReleased.
      /// </summary>
      internal void tc_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
      {
         String toothId = ((ToothControl)sender).Name;

         if (this.SelectionMode == SelectionType.Single)
         {
            this._toothList[toothId.Substring(5)].Clicked = false;
            this._selectedTooth = 0;
            bool operatingResult = this._selectedTeeth.Remove(int.Parse(toothId.Substring(5)));
            this.SelectedTeethChanged?.Invoke(this, new EventArgs());


            if (this.ToothReleased != null) this.ToothReleased(this);
         }
      }

     /// <summary>
     /// A sender whose id is not a key shows a message box, but the hover event is still raised for
     /// the parsed id.
     /// </summary>
     internal void tc_MouseEnter(object sender, MouseEventArgs e)
      { string toothId = ((ToothControl)sender).Name;
        
         if (!this._toothList.ContainsKey(toothId.Substring(5)))
         {  System.Windows.MessageBoxResult result = System.Windows.MessageBox.Show(toothId + " is not in the Dictionary");
         }
         else
            this._toothList[toothId.Substring(5)].MouseOver = true;

         //        Event for HAndling Tooth Hover
         if (this.ToothHover != null)
            this.ToothHover(new ToothEventArgs(int.Parse(toothId.Substring(5))));
      }
      internal void tc_MouseLeave(object sender, MouseEventArgs e)
      { string toothId = ((ToothControl)sender).Name;
         // Unlike MouseEnter, an unknown sender returns after the message box.
         if (!this._toothList.ContainsKey(toothId.Substring(5)))
         { System.Windows.MessageBoxResult result = System.Windows.MessageBox.Show(toothId + " is not in the Dictionary");
            return;
         }
         else
            this._toothList[toothId.Substring(5)].MouseOver = false;
      }
      #endregion

      #region Helper Functions
      /// <summary>
      /// Resets all selection state and sets ClickAllowed back to true. The null checks let it run
      /// before InitializeToothControls.
      /// </summary>
      internal void ClearSelection()
      {
         if (this._toothList != null)
         {
            foreach (ToothControl tc in this._toothList.Values)
            {
               tc.Clicked = false;
               tc.Clicked = false;
            }
         }
         if (this._selectedTeeth != null)
         {
            this._selectedTeeth.Clear();
            this.SelectedTeethChanged?.Invoke(this, new EventArgs());
         }
         _selectedTooth = 0;
         
         this._clickAllowed = true;
      }
      #endregion

      #region Event Handlers

      /// <summary>
      /// Protected so derived jaws can attach the same handler instance to their own connectors.
      /// </summary>
      protected System.Windows.RoutedEventHandler checkedHandler;
      /// <summary>
      /// Set when a ConnectorClicked handler cancels; the next Checked or Unchecked callback, which
      /// comes from reverting the toggle, is swallowed and the flag reset.
      /// </summary>
      private bool cancelFlag;

      private void connector_Checked(object sender, RoutedEventArgs e)
      { 
            ConnectorControl connector = sender as ConnectorControl;
            if (connector == null)
            {
                throw new InvalidCastException("Connector should not be null");
            }

            string currentConnector = connector.Name;
            // A null IsChecked counts as unchecked.
            bool colorState = connector.IsChecked.HasValue ? (bool)connector.IsChecked : false;
            
            ConnectorEventArgs args = null;

          // The shared center connector updates both central teeth. CenterLeft and CenterRight
          // return null in the base class, so derived jaws with a connCenter must override them.
          if (currentConnector == "connCenter")
            { 
               this.CenterLeft.SetConnectorSelectionState(colorState);
               this.CenterRight.SetConnectorSelectionState(colorState);
               args = new ConnectorEventArgs(this.CenterLeft.ToothId, this.CenterRight.ToothId, connector, colorState);
            }
            else
            {
               // The digits at index 8 and 10 of "toothCon{q}_{p}" are the quadrant and the
               // position. For "toothCon2_5" the right tooth id is "25" and the left id in the args
               // is "24".
               int leftTooth = Convert.ToInt32(currentConnector[8].ToString());
               // Only single characters are read, so the name must have its digits exactly at
               // index 8 and 10.
               int rightTooth = Convert.ToInt32(currentConnector[10].ToString());
               ToothControl right = this.GetToothById(string.Format("{0}{1}", leftTooth, rightTooth));
               if (right == null)
               {
                  throw new IndexOutOfRangeException("Should not be null");
               }

               right.SetConnectorSelectionState(colorState);
               args = new ConnectorEventArgs(string.Format("{0}{1}", leftTooth, rightTooth - 1), right.ToothId, connector, colorState);
            }

            args.Jaw = this;
            args.Connector = connector;

          // A pending cancel suppresses exactly one notification: the one caused by reverting the
          // toggle.
          if (!cancelFlag)
            {
            OnConnectorClicked(args);
            }
          else
          {
             cancelFlag = false;
          }
         
      }

      protected void OnConnectorClicked(ConnectorEventArgs e)
      {
          // The delegate is copied to a local first, so the null test and the call use the same
          // value.
          var h = this.ConnectorClicked;
          if (h != null)
          {
              h(e);
              // The flag is set before IsChecked is flipped back. Flipping raises Checked or
              // Unchecked again, and connector_Checked then sees the flag instead of raising
              // ConnectorClicked a second time. A null IsChecked reverts to false.
              if (e.Cancel)
              {
                  cancelFlag = true;
                  e.Connector.IsChecked = e.Connector.IsChecked.HasValue ? !e.Connector.IsChecked.Value : false;
              }
          }
      
      }
        #endregion

        protected virtual ToothControl CenterLeft
        {
            get
            {
                return null;
            }
        }

        protected virtual ToothControl CenterRight 
        {
            get { 
                return null;
            }

        }
        /// <summary>
        /// The base returns null, so every connector helper below either does nothing or, in the
        /// color accessors, throws NullReferenceException until a derived jaw overrides this.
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
        internal void SetConnectorEnabledForTooth(string toothId, bool state)
        {
         // For a middle tooth, the counterpart tooth's connector state is set too;
         // CounterpartTooth must then name an existing tooth, or this throws.
         if (IsMiddleTooth(toothId))
           this.GetToothById(this.CounterpartTooth(toothId)).SetConnectorEnabledState(state);

            ConnectorControl connector = this.ConnectorForToothControl(toothId);
            if (connector != null)
            {
               // Hidden rather than Collapsed keeps the connector's layout space while it is
               // invisible.
               connector.Visibility = state ? Visibility.Visible : Visibility.Hidden;
            }
        }

        internal void SetConnectorCheckedStateColorForTooth(string toothId, System.Windows.Media.Color color)
        {
            // The color accessors dereference the connector without a null check, so the tooth
            // must have one.
            this.ConnectorForToothControl(toothId).ColorCheckedState = color;
        }

        internal System.Windows.Media.Color GetConnectorCheckedStateColorForTooth(string toothId)
        {
            return this.ConnectorForToothControl(toothId).ColorCheckedState;
        }

        internal void SetConnectorUncheckedStateColorForTooth(string toothId, System.Windows.Media.Color color)
        {
            this.ConnectorForToothControl(toothId).ColorUncheckedState = color;
        }

        internal System.Windows.Media.Color GetConnectorUncheckedStateColorForTooth(string toothId)
        {
            return this.ConnectorForToothControl(toothId).ColorUncheckedState;
        }
        //Set the State for a single Connector
        internal void SetConnectorStateForTooth(string toothId, bool state)
        {
            ConnectorControl connector = this.ConnectorForToothControl(toothId);
            if (connector != null)
            {
                connector.IsChecked = state;
            }
        }

        internal void SetConnectorLock(string toothId, string message, string title, System.Windows.Media.Color c)
        {
            // A missing connector makes this a silent no-op. The lock sets the flag, message,
            // title and locked-state color together.
            ConnectorControl connector = this.ConnectorForToothControl(toothId);
            if (connector == null)
                return;

            connector.IsLocked = true;
            connector.LockMessage = message;
            connector.LockMessageTitle = title;
            connector.ColorLockedState = c;
        }

        internal void SetConnectorLock(string toothId, string message, System.Windows.Media.Color c)
        {
            // Delegates with a null title.
            this.SetConnectorLock(toothId, message, null, c);
        }

        /// <summary>
        /// Same as the four-argument lock, but leaves ColorLockedState unchanged.
        /// </summary>
        internal void SetConnectorLock(string toothId, string message, string title)
        {
            ConnectorControl connector = this.ConnectorForToothControl(toothId);
            if (connector == null)
                return;

            connector.IsLocked = true;
            connector.LockMessage = message;
            connector.LockMessageTitle = title;

        }

        internal void SetConnectorLock(string toothId, string message)
        {
            this.SetConnectorLock(toothId, message, null);
        }

        internal void ClearConnectorsToolTip()
        {
            // Ids without a connector are skipped.
            foreach (int toothId in this.GetToothIdList())
            {
                ConnectorControl connector = this.ConnectorForToothControl(toothId + "");
                if (connector != null)
                {
                    connector.ToolTip = null;
                }
            }
        }

        internal void SetConnectorsToolTip(string tooltip)
        {
            foreach (int toothId in this.GetToothIdList())
            {
                this.SetConnectorToolTip(toothId + "", tooltip);
            }
        }

        internal string GetConnectorToolTip(string toothId)
        {
            // Returns null both when there is no connector and when the tooltip is not a string.
            ConnectorControl connector = this.ConnectorForToothControl(toothId);
            if (connector == null)
                return null;
            else
                return connector.ToolTip as string;
        }

        internal void SetConnectorToolTip(string toothId, string toolTip)
        {
            ConnectorControl connector = this.ConnectorForToothControl(toothId);
            if (connector != null)
            {
                connector.ToolTip = toolTip;
            }
        }

        //Clear the State for a single Connector
        internal void ClearLock(string toothId)
        {
            // Unlocks, empties the message and makes the locked-state color transparent; a missing
            // connector is ignored.
            ConnectorControl connector = this.ConnectorForToothControl(toothId);
            if (connector == null)
                return;

            connector.IsLocked = false;
            connector.LockMessage = string.Empty;
            connector.ColorLockedState = System.Windows.Media.Colors.Transparent;
        }


        internal virtual string GetMesialToothIdForTooth(string ToothId)
        {
            return null;
        }

        internal virtual string GetDistalToothIdForTooth(string ToothId)
        {
            return null;
        }

        /// <summary>
        /// Resets every tooth control, its label border and all connector tooltips. GetToothById
        /// must return a control for each listed id, or ResetControl throws.
        /// </summary>
        public void ResetToDefault()
        {
            List<string> _toothIdList = this.GetToothIdList().ConvertAll<string>(v => v.ToString());
            foreach (string tooth in _toothIdList)
            {
                ToothControl tc = this.GetToothById(tooth);
                ConnectorControl connector = this.ConnectorForToothControl(tooth);

                if (connector != null)
                {
                    // The handler is detached while the control resets, so any Checked or
                    // Unchecked raised during the reset never reaches connector_Checked or
                    // ConnectorClicked.
                    connector.Checked -= checkedHandler;
                    connector.Unchecked -= checkedHandler;
                }

                tc.ResetControl();

                if (connector != null)
                {
                    connector.Checked += checkedHandler;
                    connector.Unchecked += checkedHandler;
                }
                //ToothLabel
                WPFToothSelectionControlv2.ToothLabel tl = this.GetToothLabelByToothId(tooth);
                if (tl != null)
                {
                    tl.LabelBorderColor = ToothSelectionControl.DEFAULT_BRUSH_FOR_TOOTH_LABEL;
                }
            }
            // Clearing the cached border brush makes the next ToothLabelBorderBrush read pick up
            // the default brush just set on the labels.
            _toothLabelBorderBrush = null;
            this.ClearConnectorsToolTip();
        }

        /// <summary>
        /// Both legend anchors are (0,0) unless a derived jaw overrides them.
        /// </summary>
        public virtual System.Windows.Point LeftAnchorLegend
        {
           get { return new Point(); }
        }
        public virtual System.Windows.Point RightAnchorLegend
        {
           get { return new Point(); }
        }
        /// <summary>
        /// Returns the label center in canvas coordinates: tooth position plus label offset plus
        /// half the label size. For example, a tooth at (100,50), an offset of (10,20) and a 30×16
        /// label give (125,78). A tooth never placed on the canvas has NaN coordinates, and a
        /// missing label throws.
        /// </summary>
        public Point GetMiddlePointOfTooth(String toothId)
        {
            ToothControl toothControl = this.GetToothById(toothId);

            double toothLeft = Canvas.GetLeft(toothControl);
            double toothTop = Canvas.GetTop(toothControl);

            string textLabel = "l" + toothId;
            UserControl lbl = this.FindName(textLabel) as UserControl;

            double moveByLeft = ToothControl.GetLabelLeft(lbl);
            double moveByTop = ToothControl.GetLabelTop(lbl);

            bool setCollapsedAgain = false;

            // A collapsed label has an ActualWidth and ActualHeight of 0, so it is made Hidden and
            // laid out to get a real size, then collapsed again.
            if (lbl.Visibility == System.Windows.Visibility.Collapsed)
            {
                lbl.Visibility = System.Windows.Visibility.Hidden;
                lbl.UpdateLayout();
                setCollapsedAgain = true;
            }

            Point p = new Point(toothLeft + moveByLeft + lbl.ActualWidth / 2,
                                toothTop + moveByTop + lbl.ActualHeight / 2);

            if (setCollapsedAgain)
            {
                lbl.Visibility = System.Windows.Visibility.Collapsed;
            }

            return p;
        }

        public System.Windows.Media.Brush GetBrushForToothLabel(string toothId)
        {
            // Returns null when the tooth has no label.
            Brush brush = null;
            ToothLabel toothLabel = this.GetToothLabelByToothId(toothId);
       
            if (toothLabel != null)
                return toothLabel.LabelBorderColor;
            else
                return brush;
        }

        public void SetBrushForToothLabel(string toothId, System.Windows.Media.Brush brush)
        {
            ToothLabel toothLabel = this.GetToothLabelByToothId(toothId);
            if (toothLabel != null)
                toothLabel.LabelBorderColor = brush;
        }

        public ToothLabel GetToothLabelByToothId(string toothId)
        {
            // Labels are named "l" plus the id, for example "l23", and found in this control's
            // name scope; a match of another type returns null.
            return this.FindName("l" + toothId) as ToothLabel;
        }

        /// <summary>
        /// Implement IDisposable
        /// </summary>
        public void Dispose()
        {
            // SuppressFinalize stops a finalizer from running after an explicit dispose.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        bool disposed = false;
        /// <summary>
        /// Disposes the connectors and tooth controls
        /// </summary>
        /// <param name="disposing">true if Dispose method call</param>
        protected virtual void Dispose(bool disposing)
        {
            // The disposed flag makes repeat calls no-ops.
            if (disposed)
                return;
            if (disposing)
            {
                List<int> _toothIdList = this.GetToothIdList();
                ConnectorControl connector = null;
                string toothStr = null;
                ToothControl tooth = null;
                // Disposes the connector and tooth control of each listed id where one exists,
                // only when called from Dispose rather than a finalizer.
                foreach (int toothId in _toothIdList)
                {
                    toothStr = toothId + "";
                    connector = this.ConnectorForToothControl(toothStr);
                    if (connector != null)
                        connector.Dispose();
                    tooth = this.GetToothById(toothStr);
                    if (tooth != null)
                        tooth.Dispose();
                }
            }
            disposed = true;
        }
    }
}
