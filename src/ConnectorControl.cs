/*
 * Shows a toggle button drawn from one connector bitmap, tinted into three images for the
 * unchecked, checked and locked states. The constructor loads the bitmap and a tint offset, sizes
 * the control from the bitmap and then assigns the three colors; each color setter renders its
 * image from that shared bitmap. While IsLocked is true, left presses are swallowed before the
 * button can toggle, and an optional notification is shown. FireOnClick lets other code toggle it
 * without a mouse, and Dispose releases the source bitmap.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace WPFToothSelectionControlv2
{
    public partial class ConnectorControl : ToggleButton, IDisposable
    {
        public ConnectorControl()
        {
            // Every tinted image is produced from this bitmap, so it must be loaded before any of
            // the color setters below run.
            _originalImage =
                                  DentalConfig.ImageHelper.ToWinFormsBitmap(Utils.ImageProvider.ConnectorImage);

            // If the resource is missing or not a boxed int, the cast yields null and the offset
            // falls back to 150. Only the unchecked tint passes this offset to the filter.
            _connectorColorOffset = TryFindResource("ConnectorControl_ColorOffset") as int? ?? 150;

            ControlHeight = _originalImage.Height;
            ControlWidth = _originalImage.Width;
            // Set before InitializeComponent so that bindings declared without an explicit source
            // resolve against this control's own properties.
            DataContext = this;

            InitializeComponent();
            // Each assignment runs a setter that renders and stores the matching state image. The
            // locked color is set first, but red is not Transparent, so it renders its own image
            // rather than copying the still-empty unchecked one.
            ColorLockedState = COLOR_LOCK_STATE;
            ColorCheckedState = COLOR_CHECHED_STATE;
            ColorUncheckedState = COLOR_UNCHECHED_STATE;

            this.PreviewMouseLeftButtonDown += this.ConnectorControl_PreviewMouseLeftButtonDown;
        }

        public static readonly Color COLOR_LOCK_STATE = Colors.Red;
        public static readonly Color COLOR_CHECHED_STATE = Color.FromRgb(0, 255, 0);
        public static readonly Color COLOR_UNCHECHED_STATE = Colors.Gray;

        /// <summary>
        /// These starting values are replaced in the constructor, through the setters.
        /// </summary>
        Color _colorUncheckedState = Color.FromArgb(255, 0, 0, 0);
        Color _colorCheckedState = Color.FromArgb(255, 0, 0, 0);
        Color _colorLockedState;
        int _connectorColorOffset = 150;

        /// <summary>
        /// The control owns this bitmap and releases it in Dispose.
        /// </summary>
        System.Drawing.Bitmap _originalImage;


        /// <summary>
        /// Read-only from outside: these images change only through the color setters.
        /// </summary>
        public static readonly DependencyProperty UncheckedStateImageProperty = DependencyProperty.Register(
           "UncheckedStateImage", typeof(BitmapImage), typeof(ConnectorControl));
        public static readonly DependencyProperty CheckedStateImageProperty = DependencyProperty.Register(
            "CheckedStateImage", typeof(BitmapImage), typeof(ConnectorControl));
        public static readonly DependencyProperty LockedStateImageProperty = DependencyProperty.Register(
            "LockedStateImage", typeof(BitmapImage), typeof(ConnectorControl));

        public BitmapImage UncheckedStateImage
        {
            get { return (BitmapImage)this.GetValue(UncheckedStateImageProperty); }
            private set
            {
                this.SetValue(UncheckedStateImageProperty, value);
            }
        }

        public BitmapImage CheckedStateImage
        {
            get { return (BitmapImage)this.GetValue(CheckedStateImageProperty); }
            private set
            {
                this.SetValue(CheckedStateImageProperty, value);
            }
        }

        /// <summary>
        /// Unlike the other two images this setter is public, so a caller can replace the locked
        /// image directly without going through ColorLockedState.
        /// </summary>
        public BitmapImage LockedStateImage
        {
            get { return (BitmapImage)this.GetValue(LockedStateImageProperty); }
            set
            {
                this.SetValue(LockedStateImageProperty, value);
            }
        }



        public Color ColorUncheckedState
        {
            get { return _colorUncheckedState; }
            set
            {
                _colorUncheckedState = value;
                UncheckedStateImage = DentalConfig.ImageHelper.ToBitmapSource(Utils.ImageProcessing.BitmapFilter.Color(_originalImage, value, _connectorColorOffset));
            }
        }

        public Color ColorCheckedState
        {
            get { return _colorCheckedState; }
            set
            {
                _colorCheckedState = value;
                CheckedStateImage = DentalConfig.ImageHelper.ToBitmapSource(Utils.ImageProcessing.BitmapFilter.Color(_originalImage, value));
            }
        }

        /// <summary>
        /// Plain properties without change notification, filled once from the bitmap size in the
        /// constructor.
        /// </summary>
        public double ControlHeight { get; set; }

        public double ControlWidth { get; set; }


        /// <summary>
        /// When true, ConnectorControl_PreviewMouseLeftButtonDown marks left presses handled, so
        /// the button does not toggle.
        /// </summary>
        public static readonly DependencyProperty IsLockedProperty = DependencyProperty.Register(
              "IsLocked", typeof(bool), typeof(ConnectorControl));
        public bool IsLocked
        {
            get { return (bool)GetValue(IsLockedProperty); }
            set { SetValue(IsLockedProperty, value); }
        }

        public string LockMessage { get; internal set; }
        public string LockMessageTitle { get; internal set; }



        /// <summary>
        /// A Transparent color reuses the current unchecked image rather than rendering a tinted
        /// copy. A later change to ColorUncheckedState does not refresh that reused image.
        /// </summary>
        public Color ColorLockedState
        {
            get { return _colorLockedState; }
            set
            {
                _colorLockedState = value;

                if (_colorLockedState == Colors.Transparent)
                {
                    // this is a hack which helps the user to see the change from locked to unlocked state
                    LockedStateImage = UncheckedStateImage;
                    return;
                }
                LockedStateImage = DentalConfig.ImageHelper.ToBitmapSource(Utils.ImageProcessing.BitmapFilter.Color(_originalImage, value));
            }
        }

        /// <summary>
        /// Exposes the protected ToggleButton.OnClick, which toggles IsChecked and raises Click,
        /// for callers such as the touch adorner that have no mouse press to route.
        /// </summary>
        internal void FireOnClick()
        {
            this.OnClick();
        }



        /// <summary>
        /// A preview handler runs before the ToggleButton's own mouse handling, so setting Handled
        /// here keeps a locked connector from toggling.
        /// </summary>
        void ConnectorControl_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (this.IsLocked)
            {
                // The notification is shown only for a non-empty message. A missing title becomes
                // an empty string.
                if (LockMessage != string.Empty && LockMessage != null)
                {
                    DentalGUIHelper.ExoNotification.Show(LockMessage, string.IsNullOrEmpty(LockMessageTitle) ? "" : LockMessageTitle, MessageBoxImage.Exclamation, true);
                }

                e.Handled = true;
            }
        }


        private Boolean disposed = false;

        /// <summary>
        /// Gets the connector image path.
        /// </summary>
        private static string ConnectorImagePath {
            get
            {
                string path = "";
                // The default metadata value of IsInDesignModeProperty is true only inside a
                // designer, which gets a relative path. At run time the path is built under the
                // application directory.
                if (System.ComponentModel.DesignerProperties.IsInDesignModeProperty.GetMetadata(typeof(DependencyObject)).DefaultValue is Boolean isInDesignMode && isInDesignMode)
                {
                    path = "../Resources/connector.png";
                }
                else
                {
                    path = DentalConfig.ConfigBase.ApplicationSettings.AppDir + "/WPFToothSelectionControl/dental_control/resources/connector.png";
                }
                return path;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Guarded by the disposed flag, so repeated calls release the bitmap at most once.
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    if (_originalImage != null)
                    {
                        _originalImage.Dispose();
                    }
                }
                disposed = true;
            }
        }
    }
}
