/*
 * Edits the overlay's advanced settings (opacity, smoothness, screen position, keyboard shortcuts,
 * bar texture, bar opacity and bar colour) on a Parameters object, and previews each change live
 * through NhBaseConfig.NhLauncher. WindowLoaded copies the saved values into the window's fields
 * and controls. From then on, the control handlers update those fields and push each change to the
 * launcher at once. OK, Apply, the close button and any close that is not a Cancel copy the fields
 * back into Parameters through SaveAdvancedParameters, while Cancel resends the saved values
 * through ResetAdvancedParameters. Shortcut recording works by aliasing: a Record button points
 * _currentShortcutBox and _currentKeyArray at one shortcut, and SetCurrentShortcut fills that
 * array in place.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;
using ZaldeNix;
using NahimicSettingsIPCLib;

namespace NhSMConfig
{
    /// <summary>
    /// Logique d'interaction pour SonicMapperAdvanceWindow.xaml
    /// </summary>
    public partial class SonicMapperAdvanceWindow : System.Windows.Window
    {
        /// <summary>
        /// Template parts looked up in WindowLoaded. Either one stays null when the window template
        /// has no part of that name, and the null checks there let the window work without it.
        /// </summary>
        private Button _minimize;
        private FrameworkElement _title;
        
        /// <summary>
        /// True between a mouse press and release on the position thumb. Only while it is true does
        /// MouseMove move the thumb.
        /// </summary>
        private bool _isDraging = false;
        /// <summary>
        /// Overlay centre as a fraction of the preview canvas, from 0 to 1 on each axis, so (0.5,
        /// 0.5) is the middle.
        /// </summary>
        private Point _position = new Point(0.0, 0.0);
        
        /// <summary>
        /// Lets the one demo button toggle between play and stop.
        /// </summary>
        private bool _isDemoPlaying = false;
        
        /// <summary>
        /// Each shortcut holds four virtual-key codes, and an entry of 0 or less is an empty slot
        /// that is not shown. These arrays are working copies: WindowLoaded clones them from
        /// Parameters and SaveAdvancedParameters clones them back.
        /// </summary>
        private int[] _hideKey = new int[4];
        private int[] _opacityMinusKey = new int[4];
        private int[] _opacityPlusKey = new int[4];
        private int[] _switchOverlayPosKey = new int[4];
        private int[] _adjustOverlaySizeKey = new int[4];
        private int[] _switchEnhancerKey = new int[4];
        private int[] _activateAudiodFilteringKey = new int[4];

        /// <summary>
        /// Set only by Button_Cancel, so that Window_Closed restores instead of saving.
        /// </summary>
        private bool _isCancel = false;
        private Parameters _parameters;


	/// <summary>
	/// Window opacity from 0 to 1. The slider shows it multiplied by 100.
	/// </summary>
	private double _opacity;
	/// <summary>
	/// While true, Opacity_ValueChanged ignores slider changes. SetOpacity sets it around its own
	/// slider update.
	/// </summary>
	private bool _isOpacityBlind;
	/// <summary>
	/// Smoothness from 0 to 1, also shown multiplied by 100 on its slider.
	/// </summary>
	private double _smoothness;


        #region Texture Bar Model

	/// <summary>
	/// _barModel is the model last sent to the launcher and may be radar. _geometricShape remembers
	/// the last geometric shape, so leaving radar texture brings that shape back. Both defaults are
	/// replaced from Parameters in WindowLoaded.
	/// </summary>
	private EModel _barModel;
	private EModel _geometricShape = EModel.kModel_Diamond;
	/// <summary>
	/// Bar opacity from 0 to 1, shown multiplied by 100 on its slider.
	/// </summary>
	private double _barOpacity = 0.8;
	/// <summary>
	/// Colour mode picked in this window: true uses the enhancer colour of the active preset, false
	/// uses _barRGBColor.
	/// </summary>
	private bool _useEnhancerColor = true;
	private bool _isBarOpacityBlind = false;
	/// <summary>
	/// Mode as loaded or as last saved. It is the baseline that Cancel returns to.
	/// </summary>
	private bool _oldValueOfUseEnhancerColor = true;
	/// <summary>
	/// RGB components, 0 to 255, of the monochrome bar colour. After a palette pick it refers to
	/// the chosen palette array itself.
	/// </summary>
	private int[] _barRGBColor = new int[3] { 255, 255, 255 };
	/// <summary>
	/// Palette for the ten colour buttons: RGBColorN paints ColorNRadioButton and is the colour
	/// that button picks. Components must stay within 0 to 255, because they are cast to byte for
	/// the button brushes.
	/// </summary>
	private int[] RGBColor1 = new int[] { 255, 255, 255 };
	private int[] RGBColor2 = new int[] { 0, 0, 0 };
	private int[] RGBColor3 = new int[] { 237, 28, 36 };
	private int[] RGBColor4 = new int[] { 247, 148, 29 };
	private int[] RGBColor5 = new int[] { 57, 181, 74 };
	private int[] RGBColor6 = new int[] { 146, 39, 143 };
	private int[] RGBColor7 = new int[] { 237, 20, 91 };
	private int[] RGBColor8 = new int[] { 46, 49, 146 };
	private int[] RGBColor9 = new int[] { 189, 171, 49 };
	private int[] RGBColor10 = new int[] { 63, 60, 109 };
	#endregion
	
        /// <summary>
        /// Point at the text box and key array of the shortcut being recorded. The
        /// Record..._Checked handlers set them, and both are null until the first of those handlers
        /// runs.
        /// </summary>
        private TextBox _currentShortcutBox;
        private int[] _currentKeyArray;
        /// <summary>
        /// Created in WindowLoaded, so it is null until the window has loaded.
        /// </summary>
        private NahimicAudioPlayer _audioPlayer;

        /// <summary>
        /// Starts from a new Parameters object of its own; the opacity values set here are replaced
        /// from it in WindowLoaded.
        /// </summary>
        public SonicMapperAdvanceWindow()
        {
            _opacity = 0.8;
            _isOpacityBlind = false;
            _parameters = new Parameters();
            this.InitializeComponent();
        }

        /// <summary>
        /// Keeps the caller's Parameters by reference, so saving writes straight into the caller's
        /// object.
        /// </summary>
        public SonicMapperAdvanceWindow(Parameters parameters)
        {
            _parameters = parameters;
            this.InitializeComponent();
        }

        /// <summary>
        /// Runs once the template is applied and layout is done, so the template parts can be found
        /// and SetSMThumbPosition can use real canvas sizes.
        /// </summary>
        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            _minimize = (Button)this.Template.FindName("PART_Minimize", this);
            if (_minimize != null)
            {
                // Escape clicks a cancel button, so this keeps Escape from minimizing the window.
                _minimize.IsCancel = false;
                _minimize.Click += new RoutedEventHandler(_minimize_Click);
            }

            _title = (FrameworkElement)this.Template.FindName("PART_Title", this);
            if (_title != null)
            {
                _title.MouseLeftButtonDown += new MouseButtonEventHandler(title_MouseLeftButtonDown);
            }
            
	    // Setting a slider's Value raises its ValueChanged handler when the value changes, so
	    // loading also resends smoothness and opacity.
	    _smoothness = _parameters.Smoothness;
	    this.Smoothness.Value = _smoothness * 100;

	    _opacity = _parameters.Opacity;
	    this.Opacity.Value = _opacity * 100;

            // Places the thumb from the saved position without sending it to the launcher.
            this.SetSMThumbPosition(_parameters.Position);

            // Cloned, because recording writes into this array in place; the saved array stays
            // untouched until SaveAdvancedParameters. The text joins the key names of the nonzero
            // entries, with " + " before each one past index 0, so {a, 0, b, 0} shows as "nameA +
            // nameB". Assigning Text raises TextChanged, whose handler sends the array to the
            // launcher.
            _hideKey = (int[])_parameters.HideKey.Clone();
            HideShowKey.Text = "";
            for (int i = 0; i < _hideKey.Length; i++)
            {
                if (_hideKey[i] > 0)
                {
                    if (i > 0)
                    {
                        HideShowKey.Text += " + ";
                    }
                    HideShowKey.Text += KeyInterop.KeyFromVirtualKey(_hideKey[i]).ToString();
                }
            }

            // Same formatting, built in tmpKey so the box text is set only once; its TextChanged
            // handler then sends the array.
            _opacityPlusKey = (int[])_parameters.OpacityPlusKey.Clone();
            string tmpKey = "";
            for (int i = 0; i < _opacityPlusKey.Length; i++)
            {
                if (_opacityPlusKey[i] > 0)
                {
                    if (i > 0)
                    {
                        tmpKey += " + ";
                    }
                    tmpKey += KeyInterop.KeyFromVirtualKey(_opacityPlusKey[i]).ToString();
                }
            }
            RecordOpacityPlusKey.Text = tmpKey;

            _opacityMinusKey = (int[])_parameters.OpacityMinusKey.Clone();
            tmpKey = "";
            for (int i = 0; i < _opacityMinusKey.Length; i++)
            {
                if (_opacityMinusKey[i] > 0)
                {
                    if (i > 0)
                    {
                        tmpKey += " + ";
                    }
                    tmpKey += KeyInterop.KeyFromVirtualKey(_opacityMinusKey[i]).ToString();
                }
            }
            RecordOpacityMinusKey.Text = tmpKey;
            
            _switchOverlayPosKey = (int[])_parameters.SwitchOverlayPosKey.Clone();
            tmpKey = "";
            for (int i = 0; i < _switchOverlayPosKey.Length; i++)
            {
                if (_switchOverlayPosKey[i] > 0)
                {
                    if (i > 0)
                    {
                        tmpKey += " + ";
                    }
                    tmpKey += KeyInterop.KeyFromVirtualKey(_switchOverlayPosKey[i]).ToString();
                }
            }
            SwitchOverlayPosKey.Text = tmpKey;

            _adjustOverlaySizeKey = (int[])_parameters.AdjustOverlaySizeKey.Clone();
            tmpKey = "";
            for (int i = 0; i < _adjustOverlaySizeKey.Length; i++)
            {
                if (_adjustOverlaySizeKey[i] > 0)
                {
                    if (i > 0)
                    {
                        tmpKey += " + ";
                    }
                    tmpKey += KeyInterop.KeyFromVirtualKey(_adjustOverlaySizeKey[i]).ToString();
                }
            }
            AdjustOverlaySizeKey.Text = tmpKey;

	    _switchEnhancerKey = (int[])_parameters.SwitchEnhancerKey.Clone();
	    tmpKey = "";
	    for (int i = 0; i < _switchEnhancerKey.Length; i++)
	    {
		if (_switchEnhancerKey[i] > 0)
		{
			if (i > 0)
			{
				tmpKey += " + ";
			}
			tmpKey += KeyInterop.KeyFromVirtualKey(_switchEnhancerKey[i]).ToString();
		}
	    }
	    SwitchEnhancerKey.Text = tmpKey;

	    // The last shortcut follows the same clone-and-format steps as the ones before it.
	    _activateAudiodFilteringKey = (int[])_parameters.ActivateAudiodFilteringKey.Clone();
	    tmpKey = "";
	    for (int i = 0; i < _activateAudiodFilteringKey.Length; i++)
	    {
		if (_activateAudiodFilteringKey[i] > 0)
		{
			if (i > 0)
			{
				tmpKey += " + ";
			}
			tmpKey += KeyInterop.KeyFromVirtualKey(_activateAudiodFilteringKey[i]).ToString();
		}
	    }
	    ActivateAudiodFilteringKey.Text = tmpKey;

            // The AudioStopped handler resets the demo button when playback ends on its own.
            _audioPlayer = new NahimicAudioPlayer();
            _audioPlayer.AudioStopped += NahimicAudioPlayer_AudioStopped;

		#region Texture Bar Model

	    // Checking a radio button runs its Checked handler, which sets _barModel and sends it. The
	    // order matters: in the radar case the shape handler first sets _barModel to the shape,
	    // and RadarTexture_Checked then sets it back to radar.
	    _barModel = _parameters.BarModel;
	    _geometricShape = _parameters.GeometricShape;

	    switch(_barModel)
	    {
		// Radar still keeps a geometric shape, so the shape picker is preset for a later switch to
		// geometric texture. A shape other than the three listed checks no shape button.
		case EModel.kModel_Radar:
		    switch(_geometricShape)
		    {
			case EModel.kModel_Diamond:
			    DiamondShapeRadioButton.IsChecked = true;
			    break;
			case EModel.kModel_Triangle:
			    TriangleShapeRadioButton.IsChecked = true;
			    break;
			case EModel.kModel_Line:
			    LineShapeRadioButton.IsChecked = true;
			    break;
		    }
		    RadarTextureRadioButton.IsChecked = true;
		    break;

		// For a geometric model, GeometricTexture_Checked copies the just-loaded _geometricShape
		// into _barModel and enables the shape panel.
		case EModel.kModel_Diamond:
		    DiamondShapeRadioButton.IsChecked = true;
		    GeometricTextureRadioButton.IsChecked = true;
		    break;

		case EModel.kModel_Triangle:
		    TriangleShapeRadioButton.IsChecked = true;
		    GeometricTextureRadioButton.IsChecked = true;
		    break;

		case EModel.kModel_Line:
		    LineShapeRadioButton.IsChecked = true;
		    GeometricTextureRadioButton.IsChecked = true;
		    break;

		// Any other model stops loading with an exception thrown from this Loaded handler.
		default:
		    throw (new Exception("System Error : unknown Texture Model !"));
	    }

	    _barOpacity = _parameters.BarOpacity;
	    this.BarOpacity.Value = _barOpacity * 100;

	    // The saved value is kept separately because the colour-mode handlers overwrite
	    // _parameters.UseEnhancerColor immediately. SaveAdvancedParameters updates it, and on
	    // Cancel ResetAdvancedParameters sends it and Window_Closed restores it.
	    _useEnhancerColor = _parameters.UseEnhancerColor;
	    _oldValueOfUseEnhancerColor = _parameters.UseEnhancerColor;
	    _barRGBColor = _parameters.BarRGBColor;

	    // In monochrome mode the saved colour is sent explicitly, whether or not it matches a
	    // palette entry.
	    if (_useEnhancerColor)
		    EnhancerColorRadioButton.IsChecked = true;
	    else
	    {
		    MonochromaticColorRadioButton.IsChecked = true;
		    NhBaseConfig.NhLauncher.SetBarColor(_barRGBColor);
	    }

	    // Each palette button is painted with its RGB values at full alpha (255).
	    Color1RadioButton.Background = new System.Windows.Media.SolidColorBrush(Color.FromArgb(255, (byte)RGBColor1[0], (byte)RGBColor1[1], (byte)RGBColor1[2]));
	    Color2RadioButton.Background = new System.Windows.Media.SolidColorBrush(Color.FromArgb(255, (byte)RGBColor2[0], (byte)RGBColor2[1], (byte)RGBColor2[2]));
	    Color3RadioButton.Background = new System.Windows.Media.SolidColorBrush(Color.FromArgb(255, (byte)RGBColor3[0], (byte)RGBColor3[1], (byte)RGBColor3[2]));
	    Color4RadioButton.Background = new System.Windows.Media.SolidColorBrush(Color.FromArgb(255, (byte)RGBColor4[0], (byte)RGBColor4[1], (byte)RGBColor4[2]));
	    Color5RadioButton.Background = new System.Windows.Media.SolidColorBrush(Color.FromArgb(255, (byte)RGBColor5[0], (byte)RGBColor5[1], (byte)RGBColor5[2]));
	    Color6RadioButton.Background = new System.Windows.Media.SolidColorBrush(Color.FromArgb(255, (byte)RGBColor6[0], (byte)RGBColor6[1], (byte)RGBColor6[2]));
	    Color7RadioButton.Background = new System.Windows.Media.SolidColorBrush(Color.FromArgb(255, (byte)RGBColor7[0], (byte)RGBColor7[1], (byte)RGBColor7[2]));
	    Color8RadioButton.Background = new System.Windows.Media.SolidColorBrush(Color.FromArgb(255, (byte)RGBColor8[0], (byte)RGBColor8[1], (byte)RGBColor8[2]));
	    Color9RadioButton.Background = new System.Windows.Media.SolidColorBrush(Color.FromArgb(255, (byte)RGBColor9[0], (byte)RGBColor9[1], (byte)RGBColor9[2]));
	    Color10RadioButton.Background = new System.Windows.Media.SolidColorBrush(Color.FromArgb(255, (byte)RGBColor10[0], (byte)RGBColor10[1], (byte)RGBColor10[2]));

	    // Only an exact match of all three components checks a button. A saved colour outside the
	    // palette checks none and stays as it is. A match runs ColorPanel_Checked, which points
	    // _barRGBColor at the palette array holding the same values.
	    if (_barRGBColor[0] == RGBColor1[0] && _barRGBColor[1] == RGBColor1[1] && _barRGBColor[2] == RGBColor1[2])
	    	Color1RadioButton.IsChecked = true;
	    else if (_barRGBColor[0] == RGBColor2[0] && _barRGBColor[1] == RGBColor2[1] && _barRGBColor[2] == RGBColor2[2])
	    	Color2RadioButton.IsChecked = true;
	    else if (_barRGBColor[0] == RGBColor3[0] && _barRGBColor[1] == RGBColor3[1] && _barRGBColor[2] == RGBColor3[2])
	    	Color3RadioButton.IsChecked = true;
	    else if (_barRGBColor[0] == RGBColor4[0] && _barRGBColor[1] == RGBColor4[1] && _barRGBColor[2] == RGBColor4[2])
	    	Color4RadioButton.IsChecked = true;
	    else if (_barRGBColor[0] == RGBColor5[0] && _barRGBColor[1] == RGBColor5[1] && _barRGBColor[2] == RGBColor5[2])
	    	Color5RadioButton.IsChecked = true;
	    else if (_barRGBColor[0] == RGBColor6[0] && _barRGBColor[1] == RGBColor6[1] && _barRGBColor[2] == RGBColor6[2])
	    	Color6RadioButton.IsChecked = true;
	    else if (_barRGBColor[0] == RGBColor7[0] && _barRGBColor[1] == RGBColor7[1] && _barRGBColor[2] == RGBColor7[2])
	    	Color7RadioButton.IsChecked = true;
	    else if (_barRGBColor[0] == RGBColor8[0] && _barRGBColor[1] == RGBColor8[1] && _barRGBColor[2] == RGBColor8[2])
	    	Color8RadioButton.IsChecked = true;
	    else if (_barRGBColor[0] == RGBColor9[0] && _barRGBColor[1] == RGBColor9[1] && _barRGBColor[2] == RGBColor9[2])
	    	Color9RadioButton.IsChecked = true;
	    else if (_barRGBColor[0] == RGBColor10[0] && _barRGBColor[1] == RGBColor10[1] && _barRGBColor[2] == RGBColor10[2])
	    	Color10RadioButton.IsChecked = true;
	    // Checking a palette button in enhancer mode switches to monochrome (ColorPanel_Checked),
	    // so the loaded colour mode is put back.
	    EnhancerColorRadioButton.IsChecked = _oldValueOfUseEnhancerColor;
	    #endregion
        }

        /// <summary>
        /// Runs on every close. Cancel only puts back the saved colour mode, because
        /// ResetAdvancedParameters has already resent the rest. Every other close saves, including
        /// the close paths that have just saved.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            if (_isCancel)
            {
			_parameters.UseEnhancerColor = _oldValueOfUseEnhancerColor;
            }
            else
            {
                SaveAdvancedParameters();
            }

            _isCancel = false;
        }


        #region Window Movement and Buttons

        /// <summary>
        /// Hooked to the template's PART_Minimize button in WindowLoaded.
        /// </summary>
        private void _minimize_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Saves before closing; Window_Closed then saves once more, since _isCancel is false.
        /// </summary>
        private void _close_Click(object sender, RoutedEventArgs e)
        {
            SaveAdvancedParameters();
            this.Close();
        }

        /// <summary>
        /// Hooked to PART_Title in WindowLoaded. DragMove drags the window while the left button is
        /// held.
        /// </summary>
        private void title_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        #endregion

        #region Screen Option

        /// <summary>
        /// Moves the opacity slider from outside without sending the value back to the launcher.
        /// The opacity is already applied there, and the ValueChanged handler would otherwise push
        /// it a second time. The value is still kept, so that the window saves it.
        /// </summary>
        public void SetOpacity(double opacity)
        {
            _isOpacityBlind = true;
            this.Opacity.Value = opacity * 100;
            _isOpacityBlind = false;
            _opacity = opacity;
        }

        /// <summary>
        /// The slider runs from 0 to 100: a value of 80 becomes opacity 0.8 and goes straight to
        /// the launcher.
        /// </summary>
        private void Opacity_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!_isOpacityBlind)
            {
                _opacity = this.Opacity.Value / 100;
                NhBaseConfig.NhLauncher.SetOpacity(_opacity);
            }
        }

        /// <summary>
        /// There is no guard flag here, so every slider change, including the one made by
        /// WindowLoaded, goes through Parameters.ActiveSmoothness.
        /// </summary>
        private void Smoothness_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            _smoothness = this.Smoothness.Value / 100;
            _parameters.ActiveSmoothness(_smoothness);
        }

        private void Smoothness_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // SerializeOnWrite is turned off for as long as the slider is pressed and turned back
            // on at release. Each access to the shared s_NahimicSettings is wrapped in
            // UseNahimicSettings and ReleaseNahimicSettings.
            NahimicSettingsBaseControl.UseNahimicSettings();
            ((INahimicSettingsCOMCtrl)NahimicSettingsBaseControl.s_NahimicSettings).SerializeOnWrite(false);
            NahimicSettingsBaseControl.ReleaseNahimicSettings();
        }

        private void Smoothness_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Turns SerializeOnWrite back on when the press ends, using the same Use/Release
            // wrapping.
            NahimicSettingsBaseControl.UseNahimicSettings();
            ((INahimicSettingsCOMCtrl)NahimicSettingsBaseControl.s_NahimicSettings).SerializeOnWrite(true);
            NahimicSettingsBaseControl.ReleaseNahimicSettings();
        }


        /// <summary>
        /// Example with a 200-wide canvas and a 20-wide thumb (radius 10): mouse X 195 gives
        /// min(185, 180) = 180, so left is 180 and _position.X is (180 + 10) / 200 = 0.95. Mouse X
        /// 3 gives -7, which clamps to 0, so X is 0.05. The stored point is the thumb centre, so it
        /// stays between radius/width and 1 − radius/width.
        /// </summary>
        private void SMPositionThumb_MouseMove(object sender, MouseEventArgs e)
        {
            if (_isDraging)
            {
                Point position = Mouse.GetPosition(this.ScreenDisplayCanvas);
                double radius = SMPositionThumb.ActualWidth / 2;
                double canvasPositionX = Math.Min(position.X - radius, ScreenDisplayCanvas.ActualWidth - 2 * radius);
                canvasPositionX = Math.Max(canvasPositionX, 0);
                double canvasPositionY = Math.Min(position.Y - radius, ScreenDisplayCanvas.ActualHeight - 2 * radius);
                canvasPositionY = Math.Max(canvasPositionY, 0);
                Canvas.SetLeft(SMPositionThumb, canvasPositionX);
                Canvas.SetTop(SMPositionThumb, canvasPositionY);
                // Canvas uses Left and Top when they are set, so these zero Right and Bottom
                // values do not move the thumb.
                Canvas.SetRight(SMPositionThumb, 0);
                Canvas.SetBottom(SMPositionThumb, 0);

                _position.X = (canvasPositionX + radius) / ScreenDisplayCanvas.ActualWidth;
                _position.Y = (canvasPositionY + radius) / ScreenDisplayCanvas.ActualHeight;

                // Sent on every move, so the overlay follows the drag live.
                NhBaseConfig.NhLauncher.SetPosition(_position);
            }
        }

        /// <summary>
        /// Inverse of the drag mapping, with no clamping and no sending: X 0.5 on a 200-wide canvas
        /// with radius 10 gives left 0.5 × 200 − 10 = 90. It relies on laid-out sizes, so it needs
        /// a loaded window.
        /// </summary>
        public void SetSMThumbPosition(Point Position)
        {
            _position = Position;
            double radius = SMPositionThumb.ActualWidth / 2;
            double canvasPositionX = _position.X * ScreenDisplayCanvas.ActualWidth - radius;
            double canvasPositionY = _position.Y * ScreenDisplayCanvas.ActualHeight - radius;
            Canvas.SetLeft(SMPositionThumb, canvasPositionX);
            Canvas.SetTop(SMPositionThumb, canvasPositionY);
            Canvas.SetRight(SMPositionThumb, 0);
            Canvas.SetBottom(SMPositionThumb, 0);
        }

        private void SMPositionThumb_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Capturing the mouse keeps MouseMove and MouseUp coming to the thumb even if the
            // pointer slips off it during a fast drag.
            _isDraging = true;
            SMPositionThumb.CaptureMouse();
        }

        private void SMPositionThumb_MouseUp(object sender, MouseButtonEventArgs e)
        {
            _isDraging = false;
            SMPositionThumb.ReleaseMouseCapture();
        }

        private void SMPositionThumb_MouseLeave(object sender, MouseEventArgs e)
        {

        }

        private void SMPositionThumb_MouseEnter(object sender, MouseEventArgs e)
        {

        }

        #endregion

        #region Access mins and plus with gamepad

        /// <summary>
        /// Runs on every text change, including the loaded text and the record prompt, so the array
        /// is resent each time.
        /// </summary>
        private void HideShowKey_TextChanged(object sender, TextChangedEventArgs e)
        {
            NhBaseConfig.NhLauncher.SetHideKey(_hideKey);
        }

        private void RecordOpacityMinusKey_TextChanged(object sender, TextChangedEventArgs e)
        {
            NhBaseConfig.NhLauncher.SetOpacityMinusKey(_opacityMinusKey);
        }

        private void RecordOpacityPlusKey_TextChanged(object sender, TextChangedEventArgs e)
        {
            NhBaseConfig.NhLauncher.SetOpacityPlusKey(_opacityPlusKey);
        }

        private void SwitchOverlayPosKey_TextChanged(object sender, TextChangedEventArgs e)
        {
            NhBaseConfig.NhLauncher.SetSwitchOverlayPosKey(_switchOverlayPosKey);
        }

        private void AdjustOverlaySizeKey_TextChanged(object sender, TextChangedEventArgs e)
        {
            NhBaseConfig.NhLauncher.SetAdjustOverlaySizeKey(_adjustOverlaySizeKey);
        }

	private void SwitchEnhancerKey_TextChanged(object sender, TextChangedEventArgs e)
        {
            NhBaseConfig.NhLauncher.SetSwitchEnhancerKey(_switchEnhancerKey);
        }

	private void ActivateAudiodFilteringKey_TextChanged(object sender, TextChangedEventArgs e)
        {
            NhBaseConfig.NhLauncher.SetActivateAudiodFilteringKey(_activateAudiodFilteringKey);
        }

        /// <summary>
        /// Copies the captured codes into the array chosen by the active Record button. That array
        /// is one of the shortcut fields, so the new shortcut lands there without reassigning the
        /// field. A Record button must have been checked first so that _currentKeyArray is set.
        /// CopyTo throws if keysArray has more than four entries.
        /// </summary>
        public void SetCurrentShortcut(int[] keysArray)
        {
            keysArray.CopyTo(_currentKeyArray, 0);
            ApplyCurrentShortcut();
        }

        /// <summary>
        /// Index 0 is shown even when it is 0; indexes 1 to 3 are added only when greater than 0.
        /// Setting the text raises that box's TextChanged, which sends the array to the launcher.
        /// </summary>
        public void ApplyCurrentShortcut()
        {
            string tmpKey = "";
            tmpKey = KeyInterop.KeyFromVirtualKey(_currentKeyArray[0]).ToString();
            for (int i = 1; i < 4; i++)
            {
                if (_currentKeyArray[i] > 0)
                {
                    tmpKey += " + " + KeyInterop.KeyFromVirtualKey(_currentKeyArray[i]).ToString();
                }
            }
            _currentShortcutBox.Text = tmpKey;
            // Unchecking the active Record button runs its _Unchecked handler, which stops capture
            // and calls this method once more. By then the other buttons are already unchecked.
            RecordHideShowKeyButton.IsChecked = false;
            RecordOpacityMinusKeyButton.IsChecked = false;
            RecordOpacityPlusKeyButton.IsChecked = false;
            RecordSwitchOverlayPosKeyButton.IsChecked = false;
            RecordAdjustOverlaySizeKeyButton.IsChecked = false;
	    RecordSwitchEnhancerKeyButton.IsChecked = false;
	    RecordActivateAudiodFilteringKeyButton.IsChecked = false;
        }

        #endregion

        #region OK and Cancel Button

        private void Button_OK(object sender, RoutedEventArgs e)
        {
            SaveAdvancedParameters();
            this.Close();
        }

        /// <summary>
        /// Saving also moves the colour-mode baseline, so a later Cancel returns to this applied
        /// state instead of the loaded one.
        /// </summary>
        private void Button_Apply(object sender, RoutedEventArgs e)
        {
            SaveAdvancedParameters();
        }

        /// <summary>
        /// _isCancel is set before Close, so the Window_Closed raised by Close restores the colour
        /// mode instead of saving.
        /// </summary>
        private void Button_Cancel(object sender, RoutedEventArgs e)
        {
            _isCancel = true;
            ResetAdvancedParameters();
            this.Close();
        }

        /// <summary>
        /// Key arrays are copied, because SetCurrentShortcut changes the window's arrays in place.
        /// The bar colour is stored by reference; it is only ever replaced, never changed in place.
        /// </summary>
        private void SaveAdvancedParameters()
        {
            _parameters.Smoothness = _smoothness;
            _parameters.Opacity = _opacity;
            _parameters.Position = _position;
            _parameters.HideKey = (int[])_hideKey.Clone();
            _parameters.OpacityPlusKey = (int[])_opacityPlusKey.Clone();
            _parameters.OpacityMinusKey = (int[])_opacityMinusKey.Clone();
            _parameters.SwitchOverlayPosKey = (int[])_switchOverlayPosKey.Clone();
            _parameters.AdjustOverlaySizeKey = (int[])_adjustOverlaySizeKey.Clone();
            _parameters.SwitchEnhancerKey = (int[])_switchEnhancerKey.Clone();
            _parameters.ActivateAudiodFilteringKey = (int[])_activateAudiodFilteringKey.Clone();

		    #region Texture Bar Model

            _parameters.BarModel = _barModel;
            _parameters.GeometricShape = _geometricShape;
            _parameters.BarOpacity = _barOpacity;
            _parameters.UseEnhancerColor = _useEnhancerColor;
            // Keeps the Cancel baseline in step with what was just saved.
            _oldValueOfUseEnhancerColor = _useEnhancerColor;
            _parameters.BarRGBColor = _barRGBColor;

		    #endregion
        }

		/// <summary>
		/// Undoes the live preview by resending the saved values to the launcher, and moves the
		/// opacity slider and position thumb back. The shortcut boxes, texture fields and colour
		/// fields of the window are left as they are, since the window closes next.
		/// </summary>
		private void ResetAdvancedParameters()
		{
			_smoothness = _parameters.Smoothness;
			_parameters.ActiveSmoothness(_smoothness);

			_opacity = _parameters.Opacity;
			// Moving the slider also runs Opacity_ValueChanged, which sends the same value. The
			// explicit SetOpacity still sends it when the value is unchanged and no event is
			// raised.
			this.Opacity.Value = _opacity * 100;
			NhBaseConfig.NhLauncher.SetOpacity(_opacity);

			_position = _parameters.Position;
			// Same mapping as SetSMThumbPosition, followed by sending the position to the
			// launcher.
			double radius = SMPositionThumb.ActualWidth / 2;
			double canvasPositionX = _position.X * ScreenDisplayCanvas.ActualWidth - radius;
			double canvasPositionY = _position.Y * ScreenDisplayCanvas.ActualHeight - radius;
			Canvas.SetLeft(SMPositionThumb, canvasPositionX);
			Canvas.SetTop(SMPositionThumb, canvasPositionY);
			Canvas.SetRight(SMPositionThumb, 0);
			Canvas.SetBottom(SMPositionThumb, 0);
			NhBaseConfig.NhLauncher.SetPosition(_position);

			// These saved arrays were never edited by recording, because the window worked on
			// clones.
			NhBaseConfig.NhLauncher.SetHideKey(_parameters.HideKey);
			NhBaseConfig.NhLauncher.SetOpacityMinusKey(_parameters.OpacityMinusKey);
			NhBaseConfig.NhLauncher.SetOpacityPlusKey(_parameters.OpacityPlusKey);
			NhBaseConfig.NhLauncher.SetSwitchOverlayPosKey(_parameters.SwitchOverlayPosKey);
			NhBaseConfig.NhLauncher.SetAdjustOverlaySizeKey(_parameters.AdjustOverlaySizeKey);
			NhBaseConfig.NhLauncher.SetSwitchEnhancerKey(_parameters.SwitchEnhancerKey);
			NhBaseConfig.NhLauncher.SetActivateAudiodFilteringKey(_parameters.ActivateAudiodFilteringKey);

			#region Texture Bar Model

	    // Sends the saved model as an unsigned number, the same way the texture handlers do.
	    NhBaseConfig.NhLauncher.SetBarModel((uint)_parameters.BarModel);

	    NhBaseConfig.NhLauncher.SetBarOpacity(_parameters.BarOpacity);

	    // Uses the same rule as EnhancerColor_Checked: the colour of the first enabled enhancer, 1
	    // to 4, of the active preset. If there is no preset or no enhancer is on, no colour is
	    // sent. The saved mode is used, because the colour-mode handlers have already written the
	    // mode picked in this window into _parameters.
	    if (_oldValueOfUseEnhancerColor)
	    {
		    Preset parametersPreset = _parameters.PresetManager.GetPresetFromID(_parameters.ActivePresetID);
		    if(null != parametersPreset && null != parametersPreset.Enhancer1 && parametersPreset.Enhancer1.State == true)
			    NhBaseConfig.NhLauncher.SetBarColor(parametersPreset.Enhancer1BarRGBColor);
		    else if(null != parametersPreset && null != parametersPreset.Enhancer2 && parametersPreset.Enhancer2.State == true)
			    NhBaseConfig.NhLauncher.SetBarColor(parametersPreset.Enhancer2BarRGBColor);
		    else if(null != parametersPreset && null != parametersPreset.Enhancer3 && parametersPreset.Enhancer3.State == true)
			    NhBaseConfig.NhLauncher.SetBarColor(parametersPreset.Enhancer3BarRGBColor);
		    else if(null != parametersPreset && null != parametersPreset.Enhancer4 && parametersPreset.Enhancer4.State == true)
			    NhBaseConfig.NhLauncher.SetBarColor(parametersPreset.Enhancer4BarRGBColor);
	    }
	    else
	    {
		    NhBaseConfig.NhLauncher.SetBarColor(_parameters.BarRGBColor);
	    }

		    #endregion
		}
        #endregion

        #region Sonic Sudio Demo

        /// <summary>
        /// The first click loads and plays the demo file and relabels the button; a second click
        /// stops playback and restores the label.
        /// </summary>
        private void PlayDemoButton_Click(object sender, RoutedEventArgs e)
        {
            if (!_isDemoPlaying)
            {
                this.PlayDemoButton.Content = "Stop test";
                this._audioPlayer.Load("Resources/Sounds/smdemo.wav");
                this._audioPlayer.Play();
                _isDemoPlaying = true;
            }
            else
            {
                this.PlayDemoButton.Content = "Test";
                this._audioPlayer.Stop();
                _isDemoPlaying = false;
            }
        }

        /// <summary>
        /// Keeps the button label and the flag in step when playback ends without a click.
        /// </summary>
        private void NahimicAudioPlayer_AudioStopped(object sender, EventArgs e)
        {
            this.PlayDemoButton.Content = "Test";
            _isDemoPlaying = false;
        }

        #endregion

        #region Keyboard Shortcut Record

        /// <summary>
        /// Unchecking the other Record buttons runs their _Unchecked handlers while
        /// _currentShortcutBox still points at the previous box, so its text is rebuilt from its
        /// array before the pointers move here. The box then shows the prompt resource, and key
        /// capture starts for this shortcut.
        /// </summary>
        private void RecordHideShowKeyButton_Checked(object sender, RoutedEventArgs e)
        {
            NhBaseConfig.NhLauncher.StopCaptureKey();
            this.RecordOpacityMinusKeyButton.IsChecked = false;
            this.RecordOpacityPlusKeyButton.IsChecked = false;
            this.RecordSwitchOverlayPosKeyButton.IsChecked = false;
            this.RecordAdjustOverlaySizeKeyButton.IsChecked = false;
            this.RecordSwitchEnhancerKeyButton.IsChecked = false;
	    this.RecordActivateAudiodFilteringKeyButton.IsChecked = false;
            _currentShortcutBox = this.HideShowKey;
            _currentKeyArray = _hideKey;
            _currentShortcutBox.SetResourceReference(TextBox.TextProperty, "TypeNewShortcutText");
            NhBaseConfig.NhLauncher.StartCaptureKey();
        }

        /// <summary>
        /// Same steps as RecordHideShowKeyButton_Checked, aimed at the opacity-minus shortcut.
        /// </summary>
        private void RecordOpacityMinusKeyButton_Checked(object sender, RoutedEventArgs e)
        {
            NhBaseConfig.NhLauncher.StopCaptureKey();
            this.RecordHideShowKeyButton.IsChecked = false;
            this.RecordOpacityPlusKeyButton.IsChecked = false;
            this.RecordSwitchOverlayPosKeyButton.IsChecked = false;
            this.RecordAdjustOverlaySizeKeyButton.IsChecked = false;
            this.RecordSwitchEnhancerKeyButton.IsChecked = false;
	    this.RecordActivateAudiodFilteringKeyButton.IsChecked = false;
            _currentShortcutBox = this.RecordOpacityMinusKey;
            _currentKeyArray = _opacityMinusKey;
            _currentShortcutBox.SetResourceReference(TextBox.TextProperty, "TypeNewShortcutText");
            NhBaseConfig.NhLauncher.StartCaptureKey();
        }

        private void RecordOpacityPlusKeyButton_Checked(object sender, RoutedEventArgs e)
        {
            NhBaseConfig.NhLauncher.StopCaptureKey();
            this.RecordHideShowKeyButton.IsChecked = false;
            this.RecordOpacityMinusKeyButton.IsChecked = false;
            this.RecordSwitchOverlayPosKeyButton.IsChecked = false;
            this.RecordAdjustOverlaySizeKeyButton.IsChecked = false;
            this.RecordSwitchEnhancerKeyButton.IsChecked = false;
	    this.RecordActivateAudiodFilteringKeyButton.IsChecked = false;
            _currentShortcutBox = this.RecordOpacityPlusKey;
            _currentKeyArray = _opacityPlusKey;
            _currentShortcutBox.SetResourceReference(TextBox.TextProperty, "TypeNewShortcutText");
            NhBaseConfig.NhLauncher.StartCaptureKey();
        }

        private void RecordSwitchOverlayPosKeyButton_Checked(object sender, RoutedEventArgs e)
        {
            NhBaseConfig.NhLauncher.StopCaptureKey();
            this.RecordHideShowKeyButton.IsChecked = false;
            this.RecordOpacityMinusKeyButton.IsChecked = false;
            this.RecordOpacityPlusKeyButton.IsChecked = false;
            this.RecordAdjustOverlaySizeKeyButton.IsChecked = false;
            this.RecordSwitchEnhancerKeyButton.IsChecked = false;
	    this.RecordActivateAudiodFilteringKeyButton.IsChecked = false;
            _currentShortcutBox = this.SwitchOverlayPosKey;
            _currentKeyArray = _switchOverlayPosKey;
            _currentShortcutBox.SetResourceReference(TextBox.TextProperty, "TypeNewShortcutText");
            NhBaseConfig.NhLauncher.StartCaptureKey();
        }

        private void RecordAdjustOverlaySizeKeyButton_Checked(object sender, RoutedEventArgs e)
        {
            NhBaseConfig.NhLauncher.StopCaptureKey();
            this.RecordHideShowKeyButton.IsChecked = false;
            this.RecordOpacityMinusKeyButton.IsChecked = false;
            this.RecordOpacityPlusKeyButton.IsChecked = false;
            this.RecordSwitchOverlayPosKeyButton.IsChecked = false;
            this.RecordSwitchEnhancerKeyButton.IsChecked = false;
	    this.RecordActivateAudiodFilteringKeyButton.IsChecked = false;
            _currentShortcutBox = this.AdjustOverlaySizeKey;
            _currentKeyArray = _adjustOverlaySizeKey;
            _currentShortcutBox.SetResourceReference(TextBox.TextProperty, "TypeNewShortcutText");
            NhBaseConfig.NhLauncher.StartCaptureKey();
        }

	/// <summary>
	/// Same steps as RecordHideShowKeyButton_Checked, aimed at the enhancer-switch shortcut.
	/// </summary>
	private void RecordSwitchEnhancerKeyButton_Checked(object sender, RoutedEventArgs e)
        {
            NhBaseConfig.NhLauncher.StopCaptureKey();
            this.RecordHideShowKeyButton.IsChecked = false;
            this.RecordOpacityMinusKeyButton.IsChecked = false;
            this.RecordOpacityPlusKeyButton.IsChecked = false;
            this.RecordSwitchOverlayPosKeyButton.IsChecked = false;
            this.RecordAdjustOverlaySizeKeyButton.IsChecked = false;
	    this.RecordActivateAudiodFilteringKeyButton.IsChecked = false;
            _currentShortcutBox = this.SwitchEnhancerKey;
            _currentKeyArray = _switchEnhancerKey;
            _currentShortcutBox.SetResourceReference(TextBox.TextProperty, "TypeNewShortcutText");
            NhBaseConfig.NhLauncher.StartCaptureKey();
        }

	private void RecordActivateAudiodFilteringKeyButton_Checked(object sender, RoutedEventArgs e)
        {
            NhBaseConfig.NhLauncher.StopCaptureKey();
            this.RecordHideShowKeyButton.IsChecked = false;
            this.RecordOpacityMinusKeyButton.IsChecked = false;
            this.RecordOpacityPlusKeyButton.IsChecked = false;
            this.RecordSwitchOverlayPosKeyButton.IsChecked = false;
            this.RecordAdjustOverlaySizeKeyButton.IsChecked = false;
	    this.RecordSwitchEnhancerKeyButton.IsChecked = false;
            _currentShortcutBox = this.ActivateAudiodFilteringKey;
            _currentKeyArray = _activateAudiodFilteringKey;
            _currentShortcutBox.SetResourceReference(TextBox.TextProperty, "TypeNewShortcutText");
            NhBaseConfig.NhLauncher.StartCaptureKey();
        }

        /// <summary>
        /// Runs when the button is unchecked by a click, by another Record button or by
        /// ApplyCurrentShortcut. It stops capture and rewrites the current box from its array,
        /// which replaces the prompt if no keys were captured.
        /// </summary>
        private void RecordHideShowKeyButton_Unchecked(object sender, RoutedEventArgs e)
        {
            NhBaseConfig.NhLauncher.StopCaptureKey();
            ApplyCurrentShortcut();
        }

        private void RecordOpacityMinusKeyButton_Unchecked(object sender, RoutedEventArgs e)
        {
            NhBaseConfig.NhLauncher.StopCaptureKey();
            ApplyCurrentShortcut();
        }

        private void RecordOpacityPlusKeyButton_Unchecked(object sender, RoutedEventArgs e)
        {
            NhBaseConfig.NhLauncher.StopCaptureKey();
            ApplyCurrentShortcut();
        }

        private void RecordSwitchOverlayPosKeyButton_Unchecked(object sender, RoutedEventArgs e)
        {
            NhBaseConfig.NhLauncher.StopCaptureKey();
            ApplyCurrentShortcut();
        }

        private void RecordAdjustOverlaySizeKeyButton_Unchecked(object sender, RoutedEventArgs e)
        {
            NhBaseConfig.NhLauncher.StopCaptureKey();
            ApplyCurrentShortcut();
        }

	private void RecordSwitchEnhancerKeyButton_Unchecked(object sender, RoutedEventArgs e)
        {
            NhBaseConfig.NhLauncher.StopCaptureKey();
            ApplyCurrentShortcut();
        }

	private void RecordActivateAudiodFilteringKeyButton_Unchecked(object sender, RoutedEventArgs e)
        {
            NhBaseConfig.NhLauncher.StopCaptureKey();
            ApplyCurrentShortcut();
        }

        #endregion

        /// <summary>
        /// Stops the demo sound when the window is unloaded.
        /// </summary>
        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            this._audioPlayer.Stop();
        }
        /// <summary>
        /// DragMove must be called while the left button is down, which this handler guarantees.
        /// </summary>
        private void Header_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

	#region Texture Bar Model

	/// <summary>
	/// Radar disables the shape panel but keeps _geometricShape, so GeometricTexture_Checked can
	/// restore it.
	/// </summary>
	private void RadarTexture_Checked(object sender, RoutedEventArgs e)
	{
		_barModel = EModel.kModel_Radar;
		NhBaseConfig.NhLauncher.SetBarModel((uint)_barModel);
		this.TextureStackPanel.IsEnabled = false;
	}

	/// <summary>
	/// Brings back the last geometric shape as the model and re-enables the shape panel.
	/// </summary>
	private void GeometricTexture_Checked(object sender, RoutedEventArgs e)
	{
		_barModel = _geometricShape;
		NhBaseConfig.NhLauncher.SetBarModel((uint)_barModel);
		this.TextureStackPanel.IsEnabled = true;
	}
	
	/// <summary>
	/// Sets both fields, so the picked shape becomes the model and is remembered for later texture
	/// switches.
	/// </summary>
	private void DiamondShape_Checked(object sender, RoutedEventArgs e)
	{
		_barModel = _geometricShape = EModel.kModel_Diamond;
		NhBaseConfig.NhLauncher.SetBarModel((uint)_barModel);
	}

	private void TriangleShape_Checked(object sender, RoutedEventArgs e)
	{
		_barModel = _geometricShape = EModel.kModel_Triangle;
		NhBaseConfig.NhLauncher.SetBarModel((uint)_barModel);
	}

	private void LineShape_Checked(object sender, RoutedEventArgs e)
	{
		_barModel = _geometricShape = EModel.kModel_Line;
		NhBaseConfig.NhLauncher.SetBarModel((uint)_barModel);
	}

	/// <summary>
	/// Maps the 0 to 100 slider to 0 to 1: a value of 80 sends 0.8.
	/// </summary>
	private void BarOpacity_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
	{
		if (!_isBarOpacityBlind)
		{
			_barOpacity = this.BarOpacity.Value / 100;
			NhBaseConfig.NhLauncher.SetBarOpacity(_barOpacity);
		}
	}

	/// <summary>
	/// Writes the mode into Parameters at once. It then sends the colour of the first enabled
	/// enhancer of the active preset, checking enhancers 1 to 4 in order. With no preset, or no
	/// enabled enhancer, no colour is sent.
	/// </summary>
	private void EnhancerColor_Checked(object sender, RoutedEventArgs e)
	{
		_useEnhancerColor = true;
		_parameters.UseEnhancerColor = _useEnhancerColor;

		Preset parametersPreset = _parameters.PresetManager.GetPresetFromID(_parameters.ActivePresetID);
		if(null != parametersPreset && null != parametersPreset.Enhancer1 && parametersPreset.Enhancer1.State == true)
			NhBaseConfig.NhLauncher.SetBarColor(parametersPreset.Enhancer1BarRGBColor);
		else if(null != parametersPreset && null != parametersPreset.Enhancer2 && parametersPreset.Enhancer2.State == true)
			NhBaseConfig.NhLauncher.SetBarColor(parametersPreset.Enhancer2BarRGBColor);
		else if(null != parametersPreset && null != parametersPreset.Enhancer3 && parametersPreset.Enhancer3.State == true)
			NhBaseConfig.NhLauncher.SetBarColor(parametersPreset.Enhancer3BarRGBColor);
		else if(null != parametersPreset && null != parametersPreset.Enhancer4 && parametersPreset.Enhancer4.State == true)
			NhBaseConfig.NhLauncher.SetBarColor(parametersPreset.Enhancer4BarRGBColor);
	}

	/// <summary>
	/// Sends the current palette colour, or the loaded colour if none has been picked.
	/// </summary>
	private void MonochromaticColor_Checked(object sender, RoutedEventArgs e)
	{
		_useEnhancerColor = false;
		_parameters.UseEnhancerColor = _useEnhancerColor;
		NhBaseConfig.NhLauncher.SetBarColor(_barRGBColor);
	}

	/// <summary>
	/// Picks the palette array by the sender's Name; an unknown name keeps the current colour. In
	/// monochrome mode the colour is sent here. Otherwise, checking the monochrome button switches
	/// the mode and its handler sends the colour, so it is sent once either way.
	/// </summary>
	private void ColorPanel_Checked(object sender, RoutedEventArgs e)
	{
		RadioButton colorButton = (RadioButton)sender;
		string buttonName = colorButton.Name;
		switch(buttonName)
		{
			case "Color1RadioButton":
				_barRGBColor = RGBColor1;
				break;
			case "Color2RadioButton":
				_barRGBColor = RGBColor2;
				break;
			case "Color3RadioButton":
				_barRGBColor = RGBColor3;
				break;
			case "Color4RadioButton":
				_barRGBColor = RGBColor4;
				break;
			case "Color5RadioButton":
				_barRGBColor = RGBColor5;
				break;
			case "Color6RadioButton":
				_barRGBColor = RGBColor6;
				break;
			case "Color7RadioButton":
				_barRGBColor = RGBColor7;
				break;
			case "Color8RadioButton":
				_barRGBColor = RGBColor8;
				break;
			case "Color9RadioButton":
				_barRGBColor = RGBColor9;
				break;
			case "Color10RadioButton":
				_barRGBColor = RGBColor10;
				break;
		}

		// IsChecked is a nullable bool, so it is compared with true.
		if(true == MonochromaticColorRadioButton.IsChecked)
	 	{
			NhBaseConfig.NhLauncher.SetBarColor(_barRGBColor);
			}
		else
			MonochromaticColorRadioButton.IsChecked = true;
	}

	#endregion
    }
}
