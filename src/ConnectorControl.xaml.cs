/*
 * Implements a toggle-button connector whose unchecked, checked and locked looks are recoloured
 * copies of one connector bitmap. The constructor converts that bitmap once and keeps it in
 * _originalImage. It then sets the three colour properties, and each setter rebuilds the matching
 * image dependency property that the XAML shows. While IsLocked is true, a preview mouse handler
 * shows LockMessage and swallows the press so no toggle happens, and FireOnClick lets internal
 * callers click the control directly. Dispose releases the kept bitmap, which every colour setter
 * reads from.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DentalGUIHelper;
using DentalConfig;
using WPFToothSelectionControlv2.Utils;
using WPFToothSelectionControlv2.Utils.ImageProcessing;
using Color = System.Windows.Media.Color;

namespace WPFToothSelectionControlv2
{
    /// <summary>
    /// Interaction logic for ConnectorControl.xaml
    /// </summary>
    public partial class ConnectorControl : System.Windows.Controls.Primitives.ToggleButton, IDisposable
    {
        private bool disposed;
        /// <summary>
        /// Placeholder black values; the constructor replaces both through their property setters
        /// so that the images get built.
        /// </summary>
        private Color _colorUncheckedState = Color.FromArgb(255, 0, 0, 0);
        private Color _colorCheckedState = Color.FromArgb(255, 0, 0, 0);
        private Color _colorLockedState;

        /// <summary>
        /// Registered without metadata, so each state image stays null until the matching colour
        /// setter assigns it.
        /// </summary>
        public static readonly DependencyProperty UncheckedStateImageProperty = DependencyProperty.Register("UncheckedStateImage", typeof(BitmapImage), typeof(ConnectorControl));
        public static readonly DependencyProperty CheckedStateImageProperty = DependencyProperty.Register("CheckedStateImage", typeof(BitmapImage), typeof(ConnectorControl));
        public static readonly DependencyProperty LockedStateImageProperty = DependencyProperty.Register("LockedStateImage", typeof(BitmapImage), typeof(ConnectorControl));
        public static readonly DependencyProperty IsLockedProperty = DependencyProperty.Register("IsLocked", typeof(bool), typeof(ConnectorControl));

        private Bitmap _originalImage;
        /// <summary>
        /// Offset passed to BitmapFilter.Color for the unchecked image only; it is 150 unless the
        /// TTSConnectorClickSpace resource resolves to an int.
        /// </summary>
        private int _connectorColorOffset = 150;

        public BitmapImage UncheckedStateImage
        {
            get { return (BitmapImage)GetValue(UncheckedStateImageProperty); }
            private set { SetValue(UncheckedStateImageProperty, value); }
        }

        public BitmapImage CheckedStateImage
        {
            get { return (BitmapImage)GetValue(CheckedStateImageProperty); }
            private set { SetValue(CheckedStateImageProperty, value); }
        }

        public BitmapImage LockedStateImage
        {
            get { return (BitmapImage)GetValue(LockedStateImageProperty); }
            set { SetValue(LockedStateImageProperty, value); }
        }

        public static readonly Color COLOR_LOCK_STATE = Colors.Red;
        public static readonly Color COLOR_CHECHED_STATE = Color.FromRgb(0, 255, 0);
        public static readonly Color COLOR_UNCHECHED_STATE = Colors.Gray;

        public Color ColorUncheckedState
        {
            get { return _colorUncheckedState; }
            set
            {
                _colorUncheckedState = value;
                // Unlike the checked and locked images, this one passes _connectorColorOffset as a
                // third argument to the filter.
                UncheckedStateImage = ImageHelper.ToBitmapSource(BitmapFilter.Color(_originalImage, value, _connectorColorOffset));
            }
        }

        public Color ColorCheckedState
        {
            get { return _colorCheckedState; }
            set
            {
                _colorCheckedState = value;
                CheckedStateImage = ImageHelper.ToBitmapSource(BitmapFilter.Color(_originalImage, value));
            }
        }

        public double ControlHeight { get; set; }

        public double ControlWidth { get; set; }

        public bool IsLocked
        {
            get { return (bool)GetValue(IsLockedProperty); }
            set { SetValue(IsLockedProperty, value); }
        }

        public string LockMessage { get; internal set; }
        public string LockMessageTitle { get; internal set; }

        public Color ColorLockedState
        {
            get { return _colorLockedState; }
            set
            {
                _colorLockedState = value;
                // With Transparent the locked image is whatever UncheckedStateImage holds at this
                // moment, so it does not follow later unchecked colour changes.
                if (_colorLockedState == Colors.Transparent)
                {
                    LockedStateImage = UncheckedStateImage;
                }
                else
                {
                    LockedStateImage = ImageHelper.ToBitmapSource(BitmapFilter.Color(_originalImage, value));
                }
            }
        }

        public ConnectorControl()
        {
            // The bitmap is converted once and kept for the control's lifetime, because every
            // colour setter recolours from this same source.
            _originalImage = ImageHelper.ToWinFormsBitmap(WPFToothSelectionControlv2.Utils.ImageProvider.ConnectorImage);

            if (TryFindResource("TTSConnectorClickSpace") is int connectorOffset)
            {
                _connectorColorOffset = connectorOffset;
            }

            // The control's size follows the source bitmap's pixel size.
            this.ControlHeight = _originalImage.Height;
            this.ControlWidth = _originalImage.Width;
            // DataContext is set before InitializeComponent so the XAML bindings resolve against
            // this control's own properties.
            this.DataContext = this;
            this.InitializeComponent();

            // Assigning the colours through their properties, after InitializeComponent, builds
            // all three state images.
            ColorLockedState = COLOR_LOCK_STATE;
            ColorCheckedState = COLOR_CHECHED_STATE;
            ColorUncheckedState = COLOR_UNCHECHED_STATE;
            // subscribe for locked state changes	
            this.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(ConnectorControl_PreviewMouseLeftButtonDown);
        }

        internal void FireOnClick()
        {
            // Exposes the protected ToggleButton click so internal code such as the touch adorner
            // can toggle the connector; this path does not pass through the mouse lock handler
            // below.
            OnClick();
        }

        void ConnectorControl_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (IsLocked)
            {
                // A null or empty message skips the notification, but the press is still blocked
                // below.
                if (LockMessage != string.Empty && LockMessage != null)
                {
                    // show tooltip message
                    ExoNotification.Show(LockMessage, string.IsNullOrEmpty(LockMessageTitle) ? "" : LockMessageTitle, MessageBoxImage.Warning, true);
                }
                // mark event as handled to prevent it1 being cought next level up -> see ToothConnectorsUserControl::connector_CheckChanged
                e.Handled = true;
            }
        }

        private static string ConnectorImagePath
        {
            get
            {
                string path = "";
                // Reads the design-mode flag from the property's default metadata, so no element
                // instance is needed; the designer gets a relative path, and the runtime path is
                // built from AppDir.
                if (Convert.ToBoolean(DesignerProperties.IsInDesignModeProperty.GetMetadata(typeof(DependencyObject)).DefaultValue))
                {
                    path = @"..\..\img\ConnectorImages.bmp";
                }
                else
                {
                    path = ConfigBase.ApplicationSettings.AppDir + @"\img\ConnectorImages.bmp";
                }

                return path;
            }
        }

        // Implement IDisposable.
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Guards against repeated Dispose calls so the bitmap is disposed at most once.
            if (disposed)
            {
                return;
            }
            // Free any other managed objects here. 			
            if (disposing && _originalImage != null)
            {
                // The bitmap is released only when disposing is true.
                _originalImage.Dispose();
            }
            disposed = true;
        }
    }
}
