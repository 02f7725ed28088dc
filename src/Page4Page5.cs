#pragma warning disable 1591

namespace VistaReg {
    public static class Win32 {
        [System.Runtime.InteropServices.DllImport("user32.dll", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
        public static extern bool GetCursorPos(out VistaReg.Win32.POINT pt);
        
        [System.Runtime.InteropServices.DllImport("user32.dll", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
        public static extern int GetWindowLong(System.IntPtr hWnd, int nIndex);
        
        [System.Runtime.InteropServices.DllImport("user32.dll", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
        public static extern int SetWindowLong(System.IntPtr hWnd, int nIndex, int newVal);
        
        public static int GWL_EXSTYLE = -20;
        
        public static int WS_EX_LAYERED = 0x80000;
        
        public static int WS_EX_TRANSPARENT = 0x20;
        
        /// <summary>
        /// Fields are in native order X then Y, both 32-bit, matching what GetCursorPos writes.
        /// </summary>
        public struct POINT {
            
            public int X;
            
            public int Y;
            
            public POINT(int x, int y) {
                X = x;
                Y = y;
            }
        }
    }
    
    public partial class Page4 : System.Windows.Controls.Page, System.ComponentModel.INotifyPropertyChanged {
        
        WizardContext _context;
        System.Windows.Controls.Image _cursor;
        System.Windows.Controls.Image _cursorAimed;
        System.Windows.Controls.Image _cursorAimed2;
        System.Windows.Controls.Image _cursorOut;
        private bool _wasSelectionOk;
        private bool _wasSelectionKo;
        private string _selectedButtonId;
        private uint _selectedX;
        private uint _selectedY;
        int _lastRefreshTime;
        string _containerId;
        System.Collections.ArrayList _wnd;
        System.Drawing.Rectangle _formBorder;
        System.ComponentModel.BackgroundWorker _bw;
        private bool _manualSelectionRequired;
        private PasswordBankClr.WinDetails _entireDlgField;
        private System.Collections.ArrayList _details;
        private System.Windows.FrameworkElement _dragScope;
        private bool _isDragging;
        private System.Windows.Window _dragdropWindow;

        private enum CursorPosType {
            In = 0,
            Aimed = 1,
            Out = 2,
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public Page4(WizardContext context) {
            _context = context;
            InitializeComponent();
            wizardBtns.IsFinishButtonVisible = false;
            WasSelectionOk = WasSelectionKo = false;
        }

        private System.Windows.Controls.Image CreateCursorImage(int size, string bitmapName) {
            System.Windows.Controls.Image image = new System.Windows.Controls.Image();
            image.Width = image.Height = size;
            image.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri(ControlCenter.Skin.GetSkinPath() + "/" + bitmapName));
            return image;
        }

        public void OnPropertyChanged(string name) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
            }
        }

        public bool IsAutoSubmit {
            get {
                return _context._registration.mAutoSubmit != PasswordBankClr.AutoSubmitType.None;
            }
            // Turning submission on chooses Manual or Automatic from radioSelect. Turning it off
            // always stores None.
            set {
                PasswordBankClr.AutoSubmitType submitType;
                if (!value) {
                    submitType = PasswordBankClr.AutoSubmitType.None;
                } else {
                    submitType = radioSelect.IsChecked == true ? PasswordBankClr.AutoSubmitType.Manual : PasswordBankClr.AutoSubmitType.Automatic;
                }
                _context._registration.mAutoSubmit = submitType;
                OnPropertyChanged("IsAutoSubmit");
            }
        }

        public bool WasSelectionOk {
            get { return _wasSelectionOk; }
            set {
                // WasSelection is derived from both flags, so each setter also raises its change.
                _wasSelectionOk = value;
                OnPropertyChanged("WasSelectionOk");
                OnPropertyChanged("WasSelection");
            }
        }

        public bool WasSelectionKo {
            get { return _wasSelectionKo; }
            set {
                _wasSelectionKo = value;
                OnPropertyChanged("WasSelectionKo");
                OnPropertyChanged("WasSelection");
            }
        }

        public bool WasSelection {
            get { return WasSelectionOk || WasSelectionKo; }
        }

        public string SelectedButtonId {
            get { return _selectedButtonId; }
            set {
                _selectedButtonId = value;
                OnPropertyChanged("SelectedButtonId");
            }
        }

        public uint SelectedX {
            get { return _selectedX; }
            set {
                _selectedX = value;
                OnPropertyChanged("SelectedX");
            }
        }

        public uint SelectedY {
            get { return _selectedY; }
            set {
                _selectedY = value;
                OnPropertyChanged("SelectedY");
            }
        }

        public bool ManualSelectionRequired {
            get { return _manualSelectionRequired; }
            set { _manualSelectionRequired = value; }
        }

        private void OnBack(object sender, System.Windows.RoutedEventArgs e) {
            // Going back is also blocked without a valid manual selection, because validation also
            // writes the submit settings into the registration.
            if (!ValidateSelection()) {
                return;
            }
            NavigationService.Navigate(_context._page3);
        }

        private void OnNext(object sender, System.Windows.RoutedEventArgs e) {
            if (!ValidateSelection()) {
                return;
            }
            NavigationService.Navigate(_context._page5);
        }

        private bool ValidateSelection() {
            if (IsAutoSubmit) {
                if (radioSelect.IsChecked == true && !WasSelectionOk) {
                    System.Windows.MessageBox.Show(ControlCenter.InfraTools.GetString("PbrNotSelected"), ControlCenter.InfraTools.GetString("DefaultCaption"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                    radioSelect.Focus();
                    return false;
                }
                // Manual mode stores the selected element and the click offset inside it.
                // Automatic leaves these fields as they were.
                if (radioSelect.IsChecked == true) {
                    _context._registration.mAutoSubmit = PasswordBankClr.AutoSubmitType.Manual;
                    _context._registration.mSubmitElementId = SelectedButtonId;
                    _context._registration.mSubmitX = SelectedX;
                    _context._registration.mSubmitY = SelectedY;
                } else {
                    _context._registration.mAutoSubmit = PasswordBankClr.AutoSubmitType.Automatic;
                }
            } else {
                _context._registration.mAutoSubmit = PasswordBankClr.AutoSubmitType.None;
            }
            return true;
        }

        private void OnCancel(object sender, System.Windows.RoutedEventArgs e) {
            _context.CancelDlg();
        }

        private void OnMouseMove(object sender, System.Windows.Input.MouseEventArgs e) {
            // Only one drag at a time. StartDragWindow blocks until the drop and clears IsDragging
            // afterwards.
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed && !IsDragging) {
                StartDragWindow(e);
            }
        }

        private void OnIsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e) {
            // This is a one-shot request: the first time the page becomes visible after it is set,
            // it opens the manual selection, then clears itself.
            if (ManualSelectionRequired) {
                expander.IsExpanded = true;
                radioSelect.IsChecked = true;
                ManualSelectionRequired = false;
            }
        }

        private void StartDragWindow(System.Windows.Input.MouseEventArgs e) {
            PasswordBankClr.WebRegistration webRegistration = _context._registration as PasswordBankClr.WebRegistration;
            if (webRegistration != null) {
                _containerId = string.Format("{0}>{1}", webRegistration.mFrameNumber, webRegistration.mFormName);
            } else {
                _containerId = string.Empty;
            }
            _wnd = _context._pbclr.GetWindowForRegistration(_context._registration.mGuid);
            // Zeroing the refresh time makes the first TestCursorPos start a refresh almost at
            // once, since TickCount counts milliseconds from system start.
            _lastRefreshTime = 0;
            _bw = new System.ComponentModel.BackgroundWorker();
            _bw.DoWork += new System.ComponentModel.DoWorkEventHandler(RefreshDetailsWorker);
            System.Windows.GiveFeedbackEventHandler feedbackHandler = new System.Windows.GiveFeedbackEventHandler(DragSource_GiveFeedback);
            System.Windows.QueryContinueDragEventHandler queryHandler = new System.Windows.QueryContinueDragEventHandler(DragSource_QueryContinueDrag);
            DragSource.GiveFeedback += feedbackHandler;
            DragSource.QueryContinueDrag += queryHandler;
            IsDragging = true;
            CreateDragDropWindow(DragSource);
            _dragdropWindow.Show();
            System.Windows.Application.Current.MainWindow.Visibility = System.Windows.Visibility.Hidden;
            // DoDragDrop blocks here until the button is released, so everything after it runs
            // once the drop is over. The main window stays hidden meanwhile so the pointer can
            // reach the windows beneath it. No effects are allowed, because only the final cursor
            // position is used.
            System.Windows.DragDrop.DoDragDrop(DragSource, new System.Windows.DataObject(), System.Windows.DragDropEffects.None);
            bool selected = false;
            Win32.POINT cursorPos;
            if (Win32.GetCursorPos(out cursorPos)) {
                PasswordBankClr.WinDetails field;
                CursorPosType posType = TestCursorPos(new System.Drawing.Point(cursorPos.X, cursorPos.Y), out field);
                // In a dialog, a drop inside the border that misses every control selects the
                // whole dialog.
                if (posType == CursorPosType.In && _context._registration is PasswordBankClr.DlgRegistration) {
                    field = _entireDlgField;
                }
                if (posType == CursorPosType.Aimed || (field != null && field == _entireDlgField)) {
                    selected = true;
                    SelectedButtonId = field.mId;
                    System.Drawing.Rectangle rect = field.mRect;
                    // The offset is taken from the field's top-left corner in screen pixels, for
                    // example cursor (250,130) on a field at (200,100) gives (50,30). The cast to
                    // uint holds because the cursor lies inside the rect in both selecting cases.
                    SelectedX = (uint)(cursorPos.X - rect.Left);
                    SelectedY = (uint)(cursorPos.Y - rect.Top);
                }
            }
            // Exactly one of the two flags is set after each drag, so WasSelection is always true
            // from then on.
            WasSelectionOk = selected;
            WasSelectionKo = !selected;
            System.Windows.Application.Current.MainWindow.Visibility = System.Windows.Visibility.Visible;
            DestroyDragDropWindow();
            IsDragging = false;
            // Handlers are removed only after the window is restored and destroyed, so feedback
            // cannot reach a closed window.
            DragSource.GiveFeedback -= feedbackHandler;
            DragSource.QueryContinueDrag -= queryHandler;
        }

        private CursorPosType TestCursorPos(System.Drawing.Point p, out PasswordBankClr.WinDetails field) {
            // Field data is refreshed in the background at most every 500 ms, and never while a
            // refresh is still running. Until one finishes, _formBorder may still be the empty
            // default, which contains no point, so the result is Out.
            if (System.Environment.TickCount - _lastRefreshTime > 500 && !_bw.IsBusy) {
                _bw.RunWorkerAsync();
            }
            // The border test comes first, so _details is only enumerated once a refresh has set a
            // border.
            if (!_formBorder.Contains(p)) {
                field = null;
                return CursorPosType.Out;
            }
            foreach (PasswordBankClr.WinDetails details in _details) {
                if (details.mRect.Contains(p)) {
                    field = details;
                    return CursorPosType.Aimed;
                }
            }
            field = null;
            return CursorPosType.In;
        }

        private void RefreshDetailsWorker(object sender, System.ComponentModel.DoWorkEventArgs e) {
            // The list is filled here and only then handed to the UI thread, which enumerates it.
            System.Collections.ArrayList details = _context._pbclr.GetFieldDetails(_wnd, _containerId, PasswordBankClr.DetailFlags.FLAG_BUTTON | PasswordBankClr.DetailFlags.FLAG_IMAGE);
            if (_context._registration is PasswordBankClr.DlgRegistration) {
                // For dialog registrations the first entry is the whole dialog. It becomes the
                // border and the fallback target, and it is removed so only controls are
                // hit-tested. The list must therefore hold at least one entry.
                _entireDlgField = (PasswordBankClr.WinDetails)details[0];
                details.RemoveAt(0);
                _details = details;
                _formBorder = _entireDlgField.mRect;
            } else {
                _details = details;
                System.Collections.ArrayList forms = _context._pbclr.GetFormDetails(_wnd);
                foreach (PasswordBankClr.WinDetails form in forms) {
                    // Web forms are matched by the "frame>form" id built in StartDragWindow. If
                    // none matches, _formBorder keeps its previous value.
                    if (form.mId == _containerId) {
                        _formBorder = form.mRect;
                        break;
                    }
                }
            }
            _lastRefreshTime = System.Environment.TickCount;
        }

        public System.Windows.FrameworkElement DragScope {
            get { return _dragScope; }
            set { _dragScope = value; }
        }

        public bool IsDragging {
            get { return _isDragging; }
            set { _isDragging = value; }
        }

        private void DragSource_QueryContinueDrag(object sender, System.Windows.QueryContinueDragEventArgs e) {
            UpdateWindowLocation();
        }

        private void DragSource_GiveFeedback(object sender, System.Windows.GiveFeedbackEventArgs e) {
            // The system cursor is hidden, and the topmost image window that follows the pointer
            // acts as the cursor.
            e.UseDefaultCursors = false;
            e.Handled = true;
            System.Windows.Input.Mouse.SetCursor(System.Windows.Input.Cursors.None);
            Win32.POINT cursorPos;
            if (!Win32.GetCursorPos(out cursorPos)) {
                return;
            }
            PasswordBankClr.WinDetails field;
            switch (TestCursorPos(new System.Drawing.Point(cursorPos.X, cursorPos.Y), out field)) {
            case CursorPosType.In:
                // Dialogs show the aimed image for In because a drop there still selects the whole
                // dialog.
                if (_context._registration is PasswordBankClr.DlgRegistration) {
                    _dragdropWindow.Content = _cursorAimed;
                    return;
                }
                _dragdropWindow.Content = _cursor;
                return;
            case CursorPosType.Aimed:
                _dragdropWindow.Content = _cursorAimed2;
                return;
            case CursorPosType.Out:
                _dragdropWindow.Content = _cursorOut;
                return;
            default:
                return;
            }
        }

        private void CreateDragDropWindow(System.Windows.Media.Visual dragElement) {
            _cursor = CreateCursorImage(32, "curstd.png");
            _cursorAimed = CreateCursorImage(32, "curaim.png");
            _cursorAimed2 = CreateCursorImage(32, "curaim2.png");
            _cursorOut = CreateCursorImage(32, "curout.png");
            _dragdropWindow = new System.Windows.Window();
            _dragdropWindow.WindowStyle = System.Windows.WindowStyle.None;
            _dragdropWindow.AllowsTransparency = true;
            _dragdropWindow.AllowDrop = false;
            _dragdropWindow.Background = null;
            _dragdropWindow.IsHitTestVisible = false;
            _dragdropWindow.SizeToContent = System.Windows.SizeToContent.WidthAndHeight;
            _dragdropWindow.Topmost = true;
            _dragdropWindow.ShowInTaskbar = false;
            // The extended style needs a window handle, which exists only from SourceInitialized
            // on. Layered plus transparent makes the image window ignore the mouse, so hit-testing
            // reaches the windows below.
            _dragdropWindow.SourceInitialized += new System.EventHandler((object sender, System.EventArgs args) => {
                System.Windows.PresentationSource source = System.Windows.PresentationSource.FromVisual(_dragdropWindow);
                System.IntPtr handle = ((System.Windows.Interop.HwndSource)source).Handle;
                int exStyle = Win32.GetWindowLong(handle, Win32.GWL_EXSTYLE);
                Win32.SetWindowLong(handle, Win32.GWL_EXSTYLE, exStyle | Win32.WS_EX_LAYERED | Win32.WS_EX_TRANSPARENT);
            });
            // Content must always be an Image, because UpdateWindowLocation reads its size through
            // a cast.
            _dragdropWindow.Content = _cursor;
            UpdateWindowLocation();
        }

        private void DestroyDragDropWindow() {
            if (_dragdropWindow != null) {
                _dragdropWindow.Close();
                _dragdropWindow = null;
            }
        }

        private void UpdateWindowLocation() {
            if (_dragdropWindow != null) {
                Win32.POINT cursorPos;
                if (!Win32.GetCursorPos(out cursorPos)) {
                    return;
                }
                // Converting the point and the screen origin and subtracting them turns screen
                // pixels into window units, and the half-size shift centres the image. At 100 %
                // scaling, cursor (400,300) with a 32-pixel image gives Left 384, Top 284.
                System.Windows.Point position = this.PointFromScreen(new System.Windows.Point(cursorPos.X, cursorPos.Y));
                position.X -= (_dragdropWindow.Content as System.Windows.Controls.Image).Width / 2d;
                position.Y -= (_dragdropWindow.Content as System.Windows.Controls.Image).Height / 2d;
                System.Windows.Point origin = this.PointFromScreen(new System.Windows.Point(0d, 0d));
                _dragdropWindow.Left = position.X - origin.X;
                _dragdropWindow.Top = position.Y - origin.Y;
            }
        }
    }
    
    public partial class Page5 : System.Windows.Controls.Page, System.ComponentModel.INotifyPropertyChanged {
        
        WizardContext _context;
        bool _testInProgress;
        bool _testDone;
        bool _testFailed;
        bool _shouldClearFields;
        uint _lastTestResult;

        public static readonly System.Windows.Input.ICommand TestCmd = new System.Windows.Input.RoutedCommand("Test", typeof(Page5));
        public static readonly System.Windows.Input.ICommand TestNewCmd = new System.Windows.Input.RoutedCommand("TestNew", typeof(Page5));

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public Page5(WizardContext context) {
            _context = context;
            InitializeComponent();
            RegisterCommands();
            wizardBtns.IsFinishButtonVisible = false;
            ShouldClearFields = true;
        }

        protected void OnPropertyChanged(string name) {
            // The handler is copied first so a subscriber removed between the check and the call
            // cannot cause a null invocation.
            System.ComponentModel.PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) {
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(name));
            }
        }

        public bool IsRegistrationTestInProgress {
            get { return _testInProgress; }
            set {
                _testInProgress = value;
                OnPropertyChanged("IsRegistrationTestInProgress");
            }
        }

        public bool IsRegistrationTestDone {
            get { return _testDone; }
            set {
                _testDone = value;
                OnPropertyChanged("IsRegistrationTestDone");
            }
        }

        public bool IsRegistrationTestFailed {
            get { return _testFailed; }
            set {
                _testFailed = value;
                OnPropertyChanged("IsRegistrationTestFailed");
            }
        }

        public bool ShouldClearFields {
            get { return _shouldClearFields; }
            set {
                _shouldClearFields = value;
                OnPropertyChanged("ShouldClearFields");
            }
        }

        public bool IsWebRegistration {
            get { return _context._registration is PasswordBankClr.WebRegistration; }
        }

        public uint LastTestResult {
            get { return _lastTestResult; }
            set { _lastTestResult = value; }
        }

        private void RegisterCommands() {
            this.CommandBindings.Add(new System.Windows.Input.CommandBinding(TestCmd, new System.Windows.Input.ExecutedRoutedEventHandler(OnTest)));
            this.CommandBindings.Add(new System.Windows.Input.CommandBinding(TestNewCmd, new System.Windows.Input.ExecutedRoutedEventHandler(OnTestNew)));
        }

        private void OnTest(object sender, System.Windows.RoutedEventArgs e) {
            RunTest(ShouldClearFields ? PasswordBankClr.TestResult.FLAG_CLEAR : 0u);
        }

        private void OnTestNew(object sender, System.Windows.RoutedEventArgs e) {
            // A test in a new window always adds FLAG_NEWWIN and adds FLAG_CLEAR only when fields
            // should be cleared.
            RunTest(PasswordBankClr.TestResult.FLAG_NEWWIN | (ShouldClearFields ? PasswordBankClr.TestResult.FLAG_CLEAR : 0u));
        }

        private void OnBack(object sender, System.Windows.RoutedEventArgs e) {
            NavigationService.Navigate(_context._page4);
        }

        private void OnNext(object sender, System.Windows.RoutedEventArgs e) {
            if (page_test_radio_notworking.IsChecked == true) {
                // The first trouble item is offered only when a retry with a different frame
                // setting is possible.
                _context._page5a.IsTrouble1NotLoadedVisible = _context._page5a.CanRetryWithDifferentFrameSetting;
                _context._page5a.IsTrouble2NotFilledVisible = true;
                _context._page5a.IsTrouble3NotSubmittedVisible = true;
                _context._page5a.IsTrouble4NoLoginVisible = true;
                NavigationService.Navigate(_context._page5a);
                return;
            }
            NavigationService.Navigate(_context._page6);
        }

        private void OnCancel(object sender, System.Windows.RoutedEventArgs e) {
            _context.CancelDlg();
        }

        private void RunTest(uint flags) {
            System.Windows.Application.Current.MainWindow.Visibility = System.Windows.Visibility.Hidden;
            // The test is queued at Background priority so the hidden main window is processed
            // before the test runs. The window stays hidden one more second, then "working" is
            // preselected.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Windows.Threading.DispatcherOperationCallback((object arg) => {
                TestRegistration(flags);
                System.Threading.Thread.Sleep(1000);
                System.Windows.Application.Current.MainWindow.Visibility = System.Windows.Visibility.Visible;
                page_test_radio_working.IsChecked = true;
                return null;
            }), null);
        }

        private void TestRegistration(uint flags) {
            IsRegistrationTestDone = false;
            IsRegistrationTestFailed = false;
            IsRegistrationTestInProgress = true;
            try {
                System.Collections.ArrayList wnd = _context._pbclr.GetWindowForRegistration(_context._registration.mGuid);
                LastTestResult = _context._pbclr.TestRegistration(wnd, _context._registration, flags);
                // Only a missing window or container counts as a failure, and any other result
                // code counts as done. An exception also counts as a failure, and the progress
                // flag is cleared in every case.
                if (LastTestResult == PasswordBankClr.TestResult.WINDOW_NOT_FOUND || LastTestResult == PasswordBankClr.TestResult.CONTAINER_NOT_FOUND) {
                    IsRegistrationTestFailed = true;
                } else {
                    IsRegistrationTestDone = true;
                }
            } catch (System.Exception) {
                IsRegistrationTestFailed = true;
            }
            IsRegistrationTestInProgress = false;
        }
    }
}

#pragma warning restore 1591
