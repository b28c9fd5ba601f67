/*
 * Shows the speakers of one layout as buttons placed on a circle in a canvas, and lets the user
 * drag them to change each speaker's angle. On load the control applies its template and sizes the
 * canvas from NSSpeakersRadius. It attaches mouse handlers to all eighteen buttons once, builds a
 * default seven-speaker list if none is set, pairs each NSSpeaker with its button, and shows only
 * those whose NSAudioMask equals the control's. Angles are read from s_NahimicSettings in degrees,
 * held on each speaker in radians, and written back and drawn by UpdateSpeakerAngle. A press held
 * 120 ms becomes a drag with looping audio, a short click plays the speaker, and Notify redraws a
 * speaker when its setting changes elsewhere.
 */
using Microsoft.Win32;
using EObnenexSetting = NahimicSettingsIPCLib.ENahimicSetting;
using ObnenexSettingsBaseControl = ZaldeNix.NahimicSettingsBaseControl;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Threading;
using System.Windows.Threading;
namespace ZaldeNix
{
    /// <summary>
    /// Obnenex Settings Advanced Sound Options 3D speakers controls
    /// </summary>
    [TemplatePart(Name = "PART_NSSpeakerFC", Type = typeof(ObnenexSettingsSpeakerButton))]
    [TemplatePart(Name = "PART_NSSpeakerSR", Type = typeof(ObnenexSettingsSpeakerButton))]
    [TemplatePart(Name = "PART_NSSpeakerSL", Type = typeof(ObnenexSettingsSpeakerButton))]
    [TemplatePart(Name = "PART_NS3DCanvas", Type = typeof(Canvas))]
    [TemplatePart(Name = "PART_NSSpeakerFL", Type = typeof(ObnenexSettingsSpeakerButton))]
    [TemplatePart(Name = "PART_NSSpeakerFR", Type = typeof(ObnenexSettingsSpeakerButton))]
    [TemplatePart(Name = "PART_NSSpeakerRL", Type = typeof(ObnenexSettingsSpeakerButton))]
    [TemplatePart(Name = "PART_NSSpeakerRR", Type = typeof(ObnenexSettingsSpeakerButton))]
    public partial class ObnenexSettings3DSpeakers : ObnenexSettingsBaseControl
    {

        /// <summary>
        /// These are registered without metadata, so none of them has a change callback. Each
        /// starts at its type's default: NSAudioMask at the enum's zero value, NSSpeakers and
        /// MMdeviceID at null, NSSpeakersRadius at 0 and NSSpeakersDraggable at false.
        /// </summary>
        public static readonly DependencyProperty NSAudioMaskProperty = DependencyProperty.Register("NSAudioMask", typeof(EAudioMask), typeof(ObnenexSettings3DSpeakers));
        public static readonly DependencyProperty NSSpeakersProperty = DependencyProperty.Register("NSSpeakers", typeof(NSSpeakerList), typeof(ObnenexSettings3DSpeakers));
        public static readonly DependencyProperty NSSpeakersRadiusProperty = DependencyProperty.Register("NSSpeakersRadius", typeof(double), typeof(ObnenexSettings3DSpeakers));
        public static readonly DependencyProperty NSSpeakersDraggableProperty = DependencyProperty.Register("NSSpeakersDraggable", typeof(Boolean), typeof(ObnenexSettings3DSpeakers));
        public static readonly DependencyProperty MMdeviceIDProperty = DependencyProperty.Register("MMdeviceID", typeof(String), typeof(ObnenexSettings3DSpeakers));


        /// <summary>
        /// When true, dragging a left or right button also moves its mirrored partner to the
        /// negated angle; it starts off and nothing in this class sets it.
        /// </summary>
        public bool Symmetry = false;
        /// <summary>
        /// Centre of PART_NS3DCanvas in canvas coordinates, set on each load. UpdateSpeakerAngle
        /// and ComputeMouseAngle both measure from it, so before the first load it is (0,0).
        /// </summary>
        private Point canvasCenter;
        /// <summary>
        /// Set by OnApplyTemplate so the load handler can skip calling ApplyTemplate when the parts
        /// are already fetched.
        /// </summary>
        private bool IsTemplateApplied;
        /// <summary>
        /// Guards the one-time attachment of button handlers in the load handler; it is never
        /// reset, and the unload handler does not detach them.
        /// </summary>
        private bool IsSpeakerHandlersAdded;

        /// <summary>
        /// The audio mode to show.
        /// </summary>
        /// <seealso cref="EAudioMask">Example</seealso>
        public EAudioMask NSAudioMask
        {
            get { return (EAudioMask)GetValue(NSAudioMaskProperty); }
            // Bindings, styles and XAML set NSAudioMaskProperty through SetValue directly and skip
            // this loop; only assignments through this wrapper show, hide and refresh the buttons.
            // NSSpeakers must be non-null here.
            set
            {
                SetValue(NSAudioMaskProperty, value);
                ObnenexSettingsSpeakerButton speakerButton;
                foreach (var speaker in this.NSSpeakers)
                {
                    speakerButton = speaker.NSSpeakerButton;

                    // Speakers not yet paired by the load handler have no button and are skipped,
                    // so setting the mask before the first load only stores the value.
                    if (speakerButton != null)
                    {
                        // Matching speakers get the current device id and a fresh angle from the
                        // stored setting, and are shown; every other paired button is hidden.
                        if (value == speaker.NSAudioMask)
                        {
                            speakerButton.Visibility = System.Windows.Visibility.Visible;
                            speaker.MMDeviceId = MMDeviceID;

                            float windowsAngleDegree = 0f;
                            s_NahimicSettings.GetFloatSetting(speaker.NSAudioChannelSetting, out windowsAngleDegree);
                            // Degrees to radians, e.g. a stored 30 becomes about 0.5236; NSAngle
                            // holds radians everywhere in this class.
                            double initialSpeakerRadianAngle = windowsAngleDegree * Math.PI / 180;
                            speaker.NSAngle = initialSpeakerRadianAngle;
                            // UpdateSpeakerAngle also writes the angle back through
                            // SetSpeakerAngleSetting before it moves the button.
                            UpdateSpeakerAngle(speaker);
                        }
                        else
                        {
                            speakerButton.Visibility = System.Windows.Visibility.Hidden;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Read at each mouse-down; when false a press never becomes a drag, but a short click
        /// still plays the speaker.
        /// </summary>
        public bool NSSpeakersDraggable
        {
            get { return (bool)GetValue(NSSpeakersDraggableProperty); }
            set { SetValue(NSSpeakersDraggableProperty, value); }
        }

        /// <summary>
        /// The list of NSSpeaker used by this ObnenexSettings3DSpeakers
        /// </summary>
        public NSSpeakerList NSSpeakers
        {
            // Each member that loops over the list dereferences it. The list must be set, by the
            // caller or by the load handler's defaults, before NSAudioMask, MMDeviceID or Notify
            // are used.
            get { return (NSSpeakerList)GetValue(NSSpeakersProperty); }
            set { SetValue(NSSpeakersProperty, value); }
        }

        /// <summary>
        /// Represents the current virtual speaker radius
        /// </summary>
        public double NSSpeakersRadius
        {
            // Distance in layout units from the canvas centre to each button's centre. The load
            // handler sizes the canvas to twice this plus 10, so a radius of 100 gives a 210 by
            // 210 canvas centred at (105,105).
            get { return (double)GetValue(NSSpeakersRadiusProperty); }
            set { SetValue(NSSpeakersRadiusProperty, value); }
        }

        /// <summary>
        /// Represents the audio endpoint to use when looping audio or playing audio clip
        /// </summary>
        public string MMDeviceID
        {
            get { return (string)GetValue(MMdeviceIDProperty); }
            set
            {
                // Only assignments through this wrapper push the id to the speakers. A binding
                // sets MMdeviceIDProperty directly, and the speakers keep their old id until a
                // load or an NSAudioMask assignment refreshes the shown ones.
                SetValue(MMdeviceIDProperty, value);
                UpdateSpeakersMMdevice();
            }
        }

        /// <summary>
        /// Builds the XAML content and leaves IsTemplateApplied false, so the first load applies
        /// the template itself.
        /// </summary>
        public ObnenexSettings3DSpeakers()
        {
            InitializeComponent();
            this.IsAcceptAllSettings = true;
            IsTemplateApplied = false;
        }

        /// <summary>
        /// Runs on each load. It subscribes to setting changes, then lays out and pairs all
        /// speakers with serialize-on-write off and IsBlind set, and restores both flags at the
        /// end. Unloaded undoes only the subscription, so a later load repeats everything here
        /// except attaching handlers.
        /// </summary>
        void ObnenexSettingsBaseControl_Loaded(object sender, RoutedEventArgs e)
        {
            SubscribeToNSetting();
            // Turned off while the loop below writes several angles through UpdateSpeakerAngle,
            // and turned back on after the try block.
            s_NahimicSettings.SerializeOnWrite(false);
            this.IsBlind = true;
            try
            {
                if (IsTemplateApplied == false)
                {
                    // Fills the PART_ fields through OnApplyTemplate before they are used below.
                    ApplyTemplate();
                }
                // The canvas is square, two radii plus a 10 unit margin; e.g. a radius of 80 gives
                // 170 by 170 and a centre of (85,85).
                PART_NS3DCanvas.Height = NSSpeakersRadius * 2 + 10;
                PART_NS3DCanvas.Width = NSSpeakersRadius * 2 + 10;
                canvasCenter = new Point(PART_NS3DCanvas.Width / 2, PART_NS3DCanvas.Height / 2);

                // The buttons' handlers are added at the first load only; a later load (after an
                // unload, e.g. a tab switch) would add them again and run each one several times.
                if (IsSpeakerHandlersAdded == false)
                {
                    // Every button gets the same four handlers. Each handler casts sender to
                    // ObnenexSettingsSpeakerButton and finds its speaker from it, so one set of
                    // handlers serves all eighteen buttons.
                    PART_NSSpeakerFL71.PreviewMouseMove += NSSpeaker_MouseMove;
                    PART_NSSpeakerFL71.Click += NSSpeaker_Click;
                    PART_NSSpeakerFL71.PreviewMouseDown += NSSPeaker_MouseDown;
                    PART_NSSpeakerFL71.PreviewMouseUp += NSSPeaker_MouseUp;

                    PART_NSSpeakerFR71.PreviewMouseMove += NSSpeaker_MouseMove;
                    PART_NSSpeakerFR71.Click += NSSpeaker_Click;
                    PART_NSSpeakerFR71.PreviewMouseDown += NSSPeaker_MouseDown;
                    PART_NSSpeakerFR71.PreviewMouseUp += NSSPeaker_MouseUp;

                    PART_NSSpeakerFC71.PreviewMouseMove += NSSpeaker_MouseMove;
                    PART_NSSpeakerFC71.Click += NSSpeaker_Click;
                    PART_NSSpeakerFC71.PreviewMouseDown += NSSPeaker_MouseDown;
                    PART_NSSpeakerFC71.PreviewMouseUp += NSSPeaker_MouseUp;

                    PART_NSSpeakerRL71.PreviewMouseMove += NSSpeaker_MouseMove;
                    PART_NSSpeakerRL71.Click += NSSpeaker_Click;
                    PART_NSSpeakerRL71.PreviewMouseDown += NSSPeaker_MouseDown;
                    PART_NSSpeakerRL71.PreviewMouseUp += NSSPeaker_MouseUp;

                    PART_NSSpeakerRR71.PreviewMouseMove += NSSpeaker_MouseMove;
                    PART_NSSpeakerRR71.Click += NSSpeaker_Click;
                    PART_NSSpeakerRR71.PreviewMouseDown += NSSPeaker_MouseDown;
                    PART_NSSpeakerRR71.PreviewMouseUp += NSSPeaker_MouseUp;

                    PART_NSSpeakerSL71.PreviewMouseMove += NSSpeaker_MouseMove;
                    PART_NSSpeakerSL71.Click += NSSpeaker_Click;
                    PART_NSSpeakerSL71.PreviewMouseDown += NSSPeaker_MouseDown;
                    PART_NSSpeakerSL71.PreviewMouseUp += NSSPeaker_MouseUp;

                    PART_NSSpeakerSR71.PreviewMouseMove += NSSpeaker_MouseMove;
                    PART_NSSpeakerSR71.Click += NSSpeaker_Click;
                    PART_NSSpeakerSR71.PreviewMouseDown += NSSPeaker_MouseDown;
                    PART_NSSpeakerSR71.PreviewMouseUp += NSSPeaker_MouseUp;

                    PART_NSSpeakerFL51.PreviewMouseMove += NSSpeaker_MouseMove;
                    PART_NSSpeakerFL51.Click += NSSpeaker_Click;
                    PART_NSSpeakerFL51.PreviewMouseDown += NSSPeaker_MouseDown;
                    PART_NSSpeakerFL51.PreviewMouseUp += NSSPeaker_MouseUp;

                    PART_NSSpeakerFR51.PreviewMouseMove += NSSpeaker_MouseMove;
                    PART_NSSpeakerFR51.Click += NSSpeaker_Click;
                    PART_NSSpeakerFR51.PreviewMouseDown += NSSPeaker_MouseDown;
                    PART_NSSpeakerFR51.PreviewMouseUp += NSSPeaker_MouseUp;

                    PART_NSSpeakerFC51.PreviewMouseMove += NSSpeaker_MouseMove;
                    PART_NSSpeakerFC51.Click += NSSpeaker_Click;
                    PART_NSSpeakerFC51.PreviewMouseDown += NSSPeaker_MouseDown;
                    PART_NSSpeakerFC51.PreviewMouseUp += NSSPeaker_MouseUp;

                    PART_NSSpeakerRL51.PreviewMouseMove += NSSpeaker_MouseMove;
                    PART_NSSpeakerRL51.Click += NSSpeaker_Click;
                    PART_NSSpeakerRL51.PreviewMouseDown += NSSPeaker_MouseDown;
                    PART_NSSpeakerRL51.PreviewMouseUp += NSSPeaker_MouseUp;

                    PART_NSSpeakerRR51.PreviewMouseMove += NSSpeaker_MouseMove;
                    PART_NSSpeakerRR51.Click += NSSpeaker_Click;
                    PART_NSSpeakerRR51.PreviewMouseDown += NSSPeaker_MouseDown;
                    PART_NSSpeakerRR51.PreviewMouseUp += NSSPeaker_MouseUp;

                    PART_NSSpeakerFL40.PreviewMouseMove += NSSpeaker_MouseMove;
                    PART_NSSpeakerFL40.Click += NSSpeaker_Click;
                    PART_NSSpeakerFL40.PreviewMouseDown += NSSPeaker_MouseDown;
                    PART_NSSpeakerFL40.PreviewMouseUp += NSSPeaker_MouseUp;

                    PART_NSSpeakerFR40.PreviewMouseMove += NSSpeaker_MouseMove;
                    PART_NSSpeakerFR40.Click += NSSpeaker_Click;
                    PART_NSSpeakerFR40.PreviewMouseDown += NSSPeaker_MouseDown;
                    PART_NSSpeakerFR40.PreviewMouseUp += NSSPeaker_MouseUp;

                    PART_NSSpeakerRL40.PreviewMouseMove += NSSpeaker_MouseMove;
                    PART_NSSpeakerRL40.Click += NSSpeaker_Click;
                    PART_NSSpeakerRL40.PreviewMouseDown += NSSPeaker_MouseDown;
                    PART_NSSpeakerRL40.PreviewMouseUp += NSSPeaker_MouseUp;

                    PART_NSSpeakerRR40.PreviewMouseMove += NSSpeaker_MouseMove;
                    PART_NSSpeakerRR40.Click += NSSpeaker_Click;
                    PART_NSSpeakerRR40.PreviewMouseDown += NSSPeaker_MouseDown;
                    PART_NSSpeakerRR40.PreviewMouseUp += NSSPeaker_MouseUp;

                    PART_NSSpeakerFL20.PreviewMouseMove += NSSpeaker_MouseMove;
                    PART_NSSpeakerFL20.Click += NSSpeaker_Click;
                    PART_NSSpeakerFL20.PreviewMouseDown += NSSPeaker_MouseDown;
                    PART_NSSpeakerFL20.PreviewMouseUp += NSSPeaker_MouseUp;

                    PART_NSSpeakerFR20.PreviewMouseMove += NSSpeaker_MouseMove;
                    PART_NSSpeakerFR20.Click += NSSpeaker_Click;
                    PART_NSSpeakerFR20.PreviewMouseDown += NSSPeaker_MouseDown;
                    PART_NSSpeakerFR20.PreviewMouseUp += NSSPeaker_MouseUp;

                    IsSpeakerHandlersAdded = true;
                }


                // The defaults cover seven channels. Only NSAudioChannelSetting is set, so each
                // speaker's NSAudioMask is whatever NSSpeaker gives it, and that mask picks both
                // its button and whether it is shown.
                if (NSSpeakers == null)
                {
                    NSSpeakers = new NSSpeakerList();
                    //build defaults speakers
                    NSSpeaker tempSpeaker;
                    tempSpeaker = new NSSpeaker();
                    tempSpeaker.NSAudioChannelSetting = EObnenexSetting.EObnenexSetting_ListenSpeakers_FL_Angle;
                    NSSpeakers.Add(tempSpeaker);
                    tempSpeaker = new NSSpeaker();
                    tempSpeaker.NSAudioChannelSetting = EObnenexSetting.EObnenexSetting_ListenSpeakers_FR_Angle;
                    NSSpeakers.Add(tempSpeaker);
                    tempSpeaker = new NSSpeaker();
                    tempSpeaker.NSAudioChannelSetting = EObnenexSetting.EObnenexSetting_ListenSpeakers_FC_Angle;
                    NSSpeakers.Add(tempSpeaker);
                    tempSpeaker = new NSSpeaker();
                    tempSpeaker.NSAudioChannelSetting = EObnenexSetting.EObnenexSetting_ListenSpeakers_RL_Angle;
                    NSSpeakers.Add(tempSpeaker);
                    tempSpeaker = new NSSpeaker();
                    tempSpeaker.NSAudioChannelSetting = EObnenexSetting.EObnenexSetting_ListenSpeakers_RR_Angle;
                    NSSpeakers.Add(tempSpeaker);
                    tempSpeaker = new NSSpeaker();
                    tempSpeaker.NSAudioChannelSetting = EObnenexSetting.EObnenexSetting_ListenSpeakers_SL_Angle;
                    NSSpeakers.Add(tempSpeaker);
                    tempSpeaker = new NSSpeaker();
                    tempSpeaker.NSAudioChannelSetting = EObnenexSetting.EObnenexSetting_ListenSpeakers_SR_Angle;
                    NSSpeakers.Add(tempSpeaker);
                }
                ObnenexSettingsSpeakerButton speakerButton;
                //pair each speaker with its button and link both
                foreach (NSSpeaker speaker in NSSpeakers)
                {
                    // getButtonFromSpeaker returns null for a mask and channel pair it does not
                    // map, and the result is used without a check. Every speaker in the list must
                    // therefore carry a mapped pair.
                    speakerButton = getButtonFromSpeaker(speaker);
                    // The link goes both ways. The NSAudioMask setter and UpdateSpeakerAngle reach
                    // the button through the speaker, and MouseMove reaches the speaker through
                    // the button's Speaker.
                    speaker.NSSpeakerButton = speakerButton;
                    speakerButton.Speaker = speaker;
                    // This is the same refresh as the NSAudioMask setter: matching speakers get
                    // the device id and stored angle and are shown, and the others are hidden.
                    if (NSAudioMask == speaker.NSAudioMask)
                    {
                        speaker.MMDeviceId = MMDeviceID;
                        float windowsAngleDegree = 0f;
                        s_NahimicSettings.GetFloatSetting(speaker.NSAudioChannelSetting, out windowsAngleDegree);
                        double initialSpeakerRadianAngle = windowsAngleDegree * Math.PI / 180;
                        speaker.NSAngle = initialSpeakerRadianAngle;
                        UpdateSpeakerAngle(speaker);
                        speakerButton.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        speakerButton.Visibility = Visibility.Hidden;
                    }

                }

            }
            catch (System.Runtime.InteropServices.COMException)
            {
            }
            // Reached when the try block completes or a COMException is swallowed. A COM failure
            // partway leaves the speakers handled so far in place and still restores both flags.
            s_NahimicSettings.SerializeOnWrite(true);
            this.IsBlind = false;
        }

        /// <summary>
        /// Gives every speaker in the list the current endpoint id, shown or not; NSSpeakers must
        /// not be null.
        /// </summary>
        private void UpdateSpeakersMMdevice()
        {
            foreach (var speaker in this.NSSpeakers)
            {
                speaker.MMDeviceId = MMDeviceID;
            }
        }

        /// <summary>
        /// Only the settings subscription is undone; the button handlers, the speaker list and the
        /// pairings all persist for the next load.
        /// </summary>
        void ObnenexSettingsBaseControl_Unloaded(object sender, RoutedEventArgs e)
        {
            UnsubscribeFromNSetting();
        }

        /// <summary>
        /// Update Giz angle based on a NSetting angle
        /// </summary>
        /// <seealso cref="ObnenexSettingsBaseControl.Notify" />
        /// <param name="eSetting">Underlying Obnenex Setting key</param>
        public override void Notify(EObnenexSetting eSetting)
        {
            // IsBlind is held for the redraw, as in the load handler, while UpdateSpeakerAngle
            // writes the angle back.
            this.IsBlind = true;
            foreach (var speaker in this.NSSpeakers)
            {
                // Only the first speaker with this setting is handled; the loop stops there
                // whether or not the angle changed.
                if (eSetting == speaker.NSAudioChannelSetting)
                {
                    float windowsAngleDegree = 0f;
                    // The stored value is re-read here, since the notification carries only the
                    // key.
                    s_NahimicSettings.GetFloatSetting(eSetting, out windowsAngleDegree);
                    double newAngle = windowsAngleDegree * Math.PI / 180;
                    // When the converted angle equals the one already held, the speaker is neither
                    // written back nor moved.
                    if (speaker.NSAngle == newAngle)
                    {
                        break;
                    }
                    speaker.NSAngle = newAngle;
                    UpdateSpeakerAngle(speaker);
                    break;
                }
            }
            this.IsBlind = false;

        }

        /// <summary>
        /// Time of the last mouse-down on any speaker button of any instance, in
        /// Environment.TickCount milliseconds; the click handler measures against it.
        /// </summary>
        private static int s_MouseDownTickCount = 0;

        /// <summary>
        /// Starts a press. When dragging is allowed, the button is marked as dragging, and after a
        /// 120 ms delay it becomes movable with a hidden cursor and looping audio, but only if it
        /// is still marked then. A release inside those 120 ms clears the mark first, so the press
        /// stays a plain click.
        /// </summary>
        void NSSPeaker_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (NSSpeakersDraggable)
            {
                ObnenexSettingsSpeakerButton speakerButton = (ObnenexSettingsSpeakerButton)sender;
                NSSpeaker speaker = getSpeakerFromButton(speakerButton);
                speakerButton.IsDragging = true;
                // The sleep runs on a new thread so the UI thread is not blocked. The state change
                // is sent back through Dispatcher.Invoke because the button and the cursor belong
                // to the UI thread.
                Thread delayedDrag = new Thread(new ThreadStart(() =>
               {
                   if (this != null)
                   {
                       Thread.Sleep(120);
                       this.Dispatcher.Invoke(DispatcherPriority.DataBind, (Action)(() =>
                           {
                               // Checked on the UI thread after the delay. The mouse-up handler
                               // resets IsDragging, so a press released within the delay does
                               // nothing here.
                               if (speakerButton.IsDragging)
                               {
                                   speakerButton.IsMovable = true;
                                   // Cursors.None hides the pointer during the drag; the mouse-up
                                   // and click handlers set the override back to the arrow.
                                   System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.None;
                                   speaker.StartLoopAudio();
                               }
                           }));
                   }
               }));
                delayedDrag.Start();

            }
            // Recorded whether or not dragging is enabled, because the click handler uses it to
            // tell a short click from the end of a drag.
            s_MouseDownTickCount = System.Environment.TickCount;
        }

        /// <summary>
        /// Ends any press by clearing both flags, restoring the arrow cursor and stopping looping
        /// audio, whether or not a drag had started. The button must be paired with a speaker in
        /// NSSpeakers, because getSpeakerFromButton returns null otherwise and its result is used
        /// directly.
        /// </summary>
        void NSSPeaker_MouseUp(object sender, MouseButtonEventArgs e)
        {
            ObnenexSettingsSpeakerButton speakerButton = (ObnenexSettingsSpeakerButton)sender;
            NSSpeaker speaker = getSpeakerFromButton(speakerButton);
            speakerButton.IsDragging = false;
            speakerButton.IsMovable = false;
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
            speaker.StopLoopAudio();
        }


        /// <summary>
        /// Play a sound based on the clicked speaker
        /// </summary>
        void NSSpeaker_Click(object sender, RoutedEventArgs e)
        {
            // Marked handled so the click does not bubble on past this control.
            e.Handled = true;
            int clickTickCount = System.Environment.TickCount;
            // A click more than 400 ms after the last mouse-down counts as the end of a drag and
            // plays nothing. E.g. with a mouse-down at tick 10000, a click at 10250 gives 250 and
            // plays, while a click at 10600 gives 600 and returns.
            if (clickTickCount - s_MouseDownTickCount > 400)
            {
                return;
            }
            ObnenexSettingsSpeakerButton speakerButton = (ObnenexSettingsSpeakerButton)sender;
            NSSpeaker speaker = getSpeakerFromButton(speakerButton);
            speakerButton.IsDragging = false;
            speakerButton.IsMovable = false;
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;


            speaker.Play();
        }

        /// <summary>
        /// Update Angle transform of the UIElement based on a speaker angle in radian (NOT Windows Angle) 
        /// </summary>
        /// <param name="speaker">A Speaker reference</param>
        void UpdateSpeakerAngle(NSSpeaker speaker)
        {
            // Obnenex angles must not be changed
            double angle = speaker.NSAngle;
            // The setting is written from NSAngle before any display shift is applied, so
            // everything after this line changes only how the button is drawn.
            speaker.SetSpeakerAngleSetting(angle);

            ObnenexSettingsSpeakerButton speakerButton = speaker.NSSpeakerButton;

            // After the special Obnenex's angles are set, we can compute animation angle
            angle = -angle;

            //Make speakers animate in the right spinning order
            angle -= Math.PI / 2;

            //convert radians to degree for RotateTransform
            double angleDeg = angle * 180 / Math.PI;

            //change layout orientation
            speakerButton.LayoutTransform = new RotateTransform(angleDeg + 180, 0, 0);



            //find the delta in X and Y (according to the speaker angle) to the virtual bounding canvas center
            Point cartesianPosition = new Point(canvasCenter.X + NSSpeakersRadius * Math.Cos(angle), canvasCenter.Y + NSSpeakersRadius * Math.Sin(angle));
            // Worked through: NSAngle 0 gives a drawing angle of -π/2, which puts the point at
            // (cx, cy - r), straight above the centre, with the button rotated 90 degrees. NSAngle
            // π/2 gives -π, which puts the point at (cx - r, cy) on the left, rotated 0 degrees.
            // Positive angles therefore move counterclockwise on screen. Subtracting half the
            // measured size centres the button on the point; before the button is measured,
            // ActualWidth and ActualHeight are 0.
            Canvas.SetLeft(speakerButton, cartesianPosition.X - (speakerButton.ActualWidth / 2));
            Canvas.SetTop(speakerButton, cartesianPosition.Y - (speakerButton.ActualHeight / 2));
            // Canvas uses Left and Top when both sides are set, so these zero Right and Bottom
            // values do not change the position.
            Canvas.SetRight(speakerButton, 0);
            Canvas.SetBottom(speakerButton, 0);


            speakerButton.Content = (int)(speaker.NSAngle);
        }

        /// <summary>
        /// Plays every speaker with this channel setting, not just the first, unlike
        /// getSpeakerFromSetting, which stops at the first match.
        /// </summary>
        private void PlaySpeakerDemoSound(EObnenexSetting eAudioChannelSetting)
        {
            foreach (var speaker in this.NSSpeakers)
            {
                if (speaker.NSAudioChannelSetting == eAudioChannelSetting)
                {
                    speaker.Play();
                }
            }

        }

        /// <summary>
        /// Maps a speaker's mask and channel to its button. EAudioMask_Speaker_51_88 uses all seven
        /// channels, EAudioMask_Speaker_51 has no SL or SR, EAudioMask_Speaker_40 has no FC, SL or
        /// SR, and EAudioMask_Speaker_20 only FL and FR. Any other pair, e.g. the _40 mask with FC,
        /// or any unlisted mask returns null.
        /// </summary>
        private ObnenexSettingsSpeakerButton getButtonFromSpeaker(NSSpeaker speaker)
        {
            //find the correct UI speaker according to the NSSpeaker in the list
            ObnenexSettingsSpeakerButton speakerButton = null;
            switch (speaker.NSAudioMask)
            {
                case EAudioMask.EAudioMask_Speaker_51_88:
                    switch (speaker.NSAudioChannelSetting)
                    {
                        case EObnenexSetting.EObnenexSetting_ListenSpeakers_FL_Angle:
                            speakerButton = PART_NSSpeakerFL71;
                            break;
                        case EObnenexSetting.EObnenexSetting_ListenSpeakers_FR_Angle:
                            speakerButton = PART_NSSpeakerFR71;
                            break;
                        case EObnenexSetting.EObnenexSetting_ListenSpeakers_FC_Angle:
                            speakerButton = PART_NSSpeakerFC71;
                            break;
                        case EObnenexSetting.EObnenexSetting_ListenSpeakers_RL_Angle:
                            speakerButton = PART_NSSpeakerRL71;
                            break;
                        case EObnenexSetting.EObnenexSetting_ListenSpeakers_RR_Angle:
                            speakerButton = PART_NSSpeakerRR71;
                            break;
                        case EObnenexSetting.EObnenexSetting_ListenSpeakers_SL_Angle:
                            speakerButton = PART_NSSpeakerSL71;
                            break;
                        case EObnenexSetting.EObnenexSetting_ListenSpeakers_SR_Angle:
                            speakerButton = PART_NSSpeakerSR71;
                            break;
                    }
                    break;
                case EAudioMask.EAudioMask_Speaker_51:
                    switch (speaker.NSAudioChannelSetting)
                    {
                        case EObnenexSetting.EObnenexSetting_ListenSpeakers_FL_Angle:
                            speakerButton = PART_NSSpeakerFL51;
                            break;
                        case EObnenexSetting.EObnenexSetting_ListenSpeakers_FR_Angle:
                            speakerButton = PART_NSSpeakerFR51;
                            break;
                        case EObnenexSetting.EObnenexSetting_ListenSpeakers_FC_Angle:
                            speakerButton = PART_NSSpeakerFC51;
                            break;
                        case EObnenexSetting.EObnenexSetting_ListenSpeakers_RL_Angle:
                            speakerButton = PART_NSSpeakerRL51;
                            break;
                        case EObnenexSetting.EObnenexSetting_ListenSpeakers_RR_Angle:
                            speakerButton = PART_NSSpeakerRR51;
                            break;
                    }
                    break;
                case EAudioMask.EAudioMask_Speaker_40:
                    switch (speaker.NSAudioChannelSetting)
                    {
                        case EObnenexSetting.EObnenexSetting_ListenSpeakers_FL_Angle:
                            speakerButton = PART_NSSpeakerFL40;
                            break;
                        case EObnenexSetting.EObnenexSetting_ListenSpeakers_FR_Angle:
                            speakerButton = PART_NSSpeakerFR40;
                            break;
                        case EObnenexSetting.EObnenexSetting_ListenSpeakers_RL_Angle:
                            speakerButton = PART_NSSpeakerRL40;
                            break;
                        case EObnenexSetting.EObnenexSetting_ListenSpeakers_RR_Angle:
                            speakerButton = PART_NSSpeakerRR40;
                            break;
                    }
                    break;
                case EAudioMask.EAudioMask_Speaker_20:
                    switch (speaker.NSAudioChannelSetting)
                    {
                        case EObnenexSetting.EObnenexSetting_ListenSpeakers_FL_Angle:
                            speakerButton = PART_NSSpeakerFL20;
                            break;
                        case EObnenexSetting.EObnenexSetting_ListenSpeakers_FR_Angle:
                            speakerButton = PART_NSSpeakerFR20;
                            break;
                    }
                    break;
            }
            return speakerButton;
        }

        /// <summary>
        /// Linear search by reference over NSSpeakers; returns null when no speaker in the list has
        /// been paired with this button.
        /// </summary>
        private NSSpeaker getSpeakerFromButton(ObnenexSettingsSpeakerButton speakerButton)
        {
            foreach (var speaker in this.NSSpeakers)
            {
                if (speaker.NSSpeakerButton == speakerButton)
                {
                    return speaker;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first speaker in list order with this channel setting, or null when none has
        /// it.
        /// </summary>
        private NSSpeaker getSpeakerFromSetting(EObnenexSetting eAudioChannelSetting)
        {
            foreach (var speaker in this.NSSpeakers)
            {
                if (speaker.NSAudioChannelSetting == eAudioChannelSetting)
                {
                    return speaker;
                }
            }
            return null;
        }


        /// <summary>
        /// Update a speaker angle based on mouse position change event
        /// </summary>
        void NSSpeaker_MouseMove(object sender, MouseEventArgs e)
        {
            ObnenexSettingsSpeakerButton speakerButton = (ObnenexSettingsSpeakerButton)sender;
            // Only after the delayed drag has set IsMovable; before that, and always when dragging
            // is off, moves over the button are ignored.
            if (speakerButton.IsMovable)
            {
                double RawAngle = ComputeMouseAngle();
                // Clamped to the speaker's own range, with Min applied before Max, so the minimum
                // wins if the two limits cross. E.g. limits of -0.5 and 0.5 turn a raw -2.0 into
                // -0.5.
                RawAngle = Math.Min(RawAngle, speakerButton.Speaker.NSMaximumAngle);
                RawAngle = Math.Max(RawAngle, speakerButton.Speaker.NSMinimumAngle);
                // The button's Speaker, set when the load handler pairs them, is used directly
                // here instead of the list search.
                speakerButton.Speaker.NSAngle = RawAngle;
                UpdateSpeakerAngle(speakerButton.Speaker);
                // The mirrored partner gets the negated angle and is not clamped to its own
                // limits. Each left button of a layout has its right partner and the reverse; the
                // centre buttons have none. Any other button name reaches the default case and
                // throws while Symmetry is on.
                if (Symmetry == true)
                {
                    switch (speakerButton.Name)
                    {
                        case "PART_NSSpeakerFC71":
                        case "PART_NSSpeakerFC51":
                            break;
                        case "PART_NSSpeakerFL71":
                            PART_NSSpeakerFR71.Speaker.NSAngle = -RawAngle;
                            UpdateSpeakerAngle(PART_NSSpeakerFR71.Speaker);
                            break;
                        case "PART_NSSpeakerFR71":
                            PART_NSSpeakerFL71.Speaker.NSAngle = -RawAngle;
                            UpdateSpeakerAngle(PART_NSSpeakerFL71.Speaker);
                            break;
                        case "PART_NSSpeakerRL71":
                            PART_NSSpeakerRR71.Speaker.NSAngle = -RawAngle;
                            UpdateSpeakerAngle(PART_NSSpeakerRR71.Speaker);
                            break;
                        case "PART_NSSpeakerRR71":
                            PART_NSSpeakerRL71.Speaker.NSAngle = -RawAngle;
                            UpdateSpeakerAngle(PART_NSSpeakerRL71.Speaker);
                            break;
                        case "PART_NSSpeakerSL71":
                            PART_NSSpeakerSR71.Speaker.NSAngle = -RawAngle;
                            UpdateSpeakerAngle(PART_NSSpeakerSR71.Speaker);
                            break;
                        case "PART_NSSpeakerSR71":
                            PART_NSSpeakerSL71.Speaker.NSAngle = -RawAngle;
                            UpdateSpeakerAngle(PART_NSSpeakerSL71.Speaker);
                            break;
                        case "PART_NSSpeakerFL51":
                            PART_NSSpeakerFR51.Speaker.NSAngle = -RawAngle;
                            UpdateSpeakerAngle(PART_NSSpeakerFR51.Speaker);
                            break;
                        case "PART_NSSpeakerFR51":
                            PART_NSSpeakerFL51.Speaker.NSAngle = -RawAngle;
                            UpdateSpeakerAngle(PART_NSSpeakerFL51.Speaker);
                            break;
                        case "PART_NSSpeakerRL51":
                            PART_NSSpeakerRR51.Speaker.NSAngle = -RawAngle;
                            UpdateSpeakerAngle(PART_NSSpeakerRR51.Speaker);
                            break;
                        case "PART_NSSpeakerRR51":
                            PART_NSSpeakerRL51.Speaker.NSAngle = -RawAngle;
                            UpdateSpeakerAngle(PART_NSSpeakerRL51.Speaker);
                            break;
                        case "PART_NSSpeakerFL40":
                            PART_NSSpeakerFR40.Speaker.NSAngle = -RawAngle;
                            UpdateSpeakerAngle(PART_NSSpeakerFR40.Speaker);
                            break;
                        case "PART_NSSpeakerFR40":
                            PART_NSSpeakerFL40.Speaker.NSAngle = -RawAngle;
                            UpdateSpeakerAngle(PART_NSSpeakerFL40.Speaker);
                            break;
                        case "PART_NSSpeakerRL40":
                            PART_NSSpeakerRR40.Speaker.NSAngle = -RawAngle;
                            UpdateSpeakerAngle(PART_NSSpeakerRR40.Speaker);
                            break;
                        case "PART_NSSpeakerRR40":
                            PART_NSSpeakerRL40.Speaker.NSAngle = -RawAngle;
                            UpdateSpeakerAngle(PART_NSSpeakerRL40.Speaker);
                            break;
                        case "PART_NSSpeakerFL20":
                            PART_NSSpeakerFR20.Speaker.NSAngle = -RawAngle;
                            UpdateSpeakerAngle(PART_NSSpeakerFR20.Speaker);
                            break;
                        case "PART_NSSpeakerFR20":
                            PART_NSSpeakerFL20.Speaker.NSAngle = -RawAngle;
                            UpdateSpeakerAngle(PART_NSSpeakerFL20.Speaker);
                            break;
                        default:
                            throw new Exception("Unknowed Speaker");
                    }
                }
            }
        }

        /// <summary>
        /// Compute angle based on virtual bounding box center and mouse position
        /// </summary>
        double ComputeMouseAngle()
        {
            Point absoluteCartesianMousePosition = Mouse.GetPosition(PART_NS3DCanvas);
            // Atan2 takes the x offset first, so the angle is measured from the downward y axis: a
            // point directly below the centre gives 0, and a point to the right gives π/2.
            double RawAngle = Math.Atan2(absoluteCartesianMousePosition.X - canvasCenter.X, absoluteCartesianMousePosition.Y - canvasCenter.Y);

            // Adding π moves the zero to straight up, and the checks wrap the result into (-π, π].
            // E.g. above the centre gives π + π = 2π, wrapped to 0, and to the right gives 3π/2,
            // wrapped to -π/2. These match UpdateSpeakerAngle, where 0 is drawn at the top and
            // -π/2 at the right.
            RawAngle += Math.PI;
            if (RawAngle > Math.PI)
                RawAngle -= 2 * Math.PI;
            if (RawAngle < -Math.PI)
                RawAngle += 2 * Math.PI;

            return RawAngle;
        }

        /// <summary>
        /// When template is applied, retrieve UI elements references
        /// </summary>
        /// <see cref="FrameworkElement.OnApplyTemplate" />
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Set first so the load handler does not call ApplyTemplate again.
            IsTemplateApplied = true;
            // Each part replaces its field only when the template holds an element of that name
            // and type. A missing or differently typed part leaves the field's earlier value,
            // which the load handler then uses.
            Canvas canvas = base.GetTemplateChild("PART_NS3DCanvas") as Canvas;
            if (canvas != null)
            {
                PART_NS3DCanvas = canvas;
            }
            //7.1 speakers
            ObnenexSettingsSpeakerButton speakerButton = base.GetTemplateChild("PART_NSSpeakerFL71") as ObnenexSettingsSpeakerButton;
            if (speakerButton != null)
            {
                PART_NSSpeakerFL71 = speakerButton;
            }
            speakerButton = base.GetTemplateChild("PART_NSSpeakerFR71") as ObnenexSettingsSpeakerButton;
            if (speakerButton != null)
            {
                PART_NSSpeakerFR71 = speakerButton;
            }
            speakerButton = base.GetTemplateChild("PART_NSSpeakerFC71") as ObnenexSettingsSpeakerButton;
            if (speakerButton != null)
            {
                PART_NSSpeakerFC71 = speakerButton;
            }
            speakerButton = base.GetTemplateChild("PART_NSSpeakerRL71") as ObnenexSettingsSpeakerButton;
            if (speakerButton != null)
            {
                PART_NSSpeakerRL71 = speakerButton;
            }
            speakerButton = base.GetTemplateChild("PART_NSSpeakerRR71") as ObnenexSettingsSpeakerButton;
            if (speakerButton != null)
            {
                PART_NSSpeakerRR71 = speakerButton;
            }
            speakerButton = base.GetTemplateChild("PART_NSSpeakerSL71") as ObnenexSettingsSpeakerButton;
            if (speakerButton != null)
            {
                PART_NSSpeakerSL71 = speakerButton;
            }
            speakerButton = base.GetTemplateChild("PART_NSSpeakerSR71") as ObnenexSettingsSpeakerButton;
            if (speakerButton != null)
            {
                PART_NSSpeakerSR71 = speakerButton;
            }
            //5.1 speakers
            speakerButton = base.GetTemplateChild("PART_NSSpeakerFL51") as ObnenexSettingsSpeakerButton;
            if (speakerButton != null)
            {
                PART_NSSpeakerFL51 = speakerButton;
            }
            speakerButton = base.GetTemplateChild("PART_NSSpeakerFR51") as ObnenexSettingsSpeakerButton;
            if (speakerButton != null)
            {
                PART_NSSpeakerFR51 = speakerButton;
            }
            speakerButton = base.GetTemplateChild("PART_NSSpeakerFC51") as ObnenexSettingsSpeakerButton;
            if (speakerButton != null)
            {
                PART_NSSpeakerFC51 = speakerButton;
            }
            speakerButton = base.GetTemplateChild("PART_NSSpeakerRL51") as ObnenexSettingsSpeakerButton;
            if (speakerButton != null)
            {
                PART_NSSpeakerRL51 = speakerButton;
            }
            speakerButton = base.GetTemplateChild("PART_NSSpeakerRR51") as ObnenexSettingsSpeakerButton;
            if (speakerButton != null)
            {
                PART_NSSpeakerRR51 = speakerButton;
            }
            //4.0 speakers
            speakerButton = base.GetTemplateChild("PART_NSSpeakerFL40") as ObnenexSettingsSpeakerButton;
            if (speakerButton != null)
            {
                PART_NSSpeakerFL40 = speakerButton;
            }
            speakerButton = base.GetTemplateChild("PART_NSSpeakerFR40") as ObnenexSettingsSpeakerButton;
            if (speakerButton != null)
            {
                PART_NSSpeakerFR40 = speakerButton;
            }
            speakerButton = base.GetTemplateChild("PART_NSSpeakerRL40") as ObnenexSettingsSpeakerButton;
            if (speakerButton != null)
            {
                PART_NSSpeakerRL40 = speakerButton;
            }
            speakerButton = base.GetTemplateChild("PART_NSSpeakerRR40") as ObnenexSettingsSpeakerButton;
            if (speakerButton != null)
            {
                PART_NSSpeakerRR40 = speakerButton;
            }
            //2.0 speakers
            speakerButton = base.GetTemplateChild("PART_NSSpeakerFL20") as ObnenexSettingsSpeakerButton;
            if (speakerButton != null)
            {
                PART_NSSpeakerFL20 = speakerButton;
            }
            speakerButton = base.GetTemplateChild("PART_NSSpeakerFR20") as ObnenexSettingsSpeakerButton;
            if (speakerButton != null)
            {
                PART_NSSpeakerFR20 = speakerButton;
            }
        }
    }
}
