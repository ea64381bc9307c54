using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Threading;

namespace G_Mouse_Macro
{
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    static class Program
    {
        private const string SingleInstanceMutexName = @"Local\GMacro_SingleInstance_v1";
        // 전용 Auto-reset 이벤트: 실행 중 인스턴스에 "창 표시" 요청을 보낸다
        private const string ShowEventName = @"Local\GMacro_ShowExisting_v1";

        /// <summary>
        /// 해상도 타이밍 제어를 위해 시스템 타이머 간격을 0.5 ms(5000)로 강제 설정한다.
        /// Windows 기본값 15.6 ms 타이머 틱을 우회해 Thread.Sleep 등 스케줄링을 정밀하게 만든다.
        /// </summary>
        [DllImport("ntdll.dll", EntryPoint = "NtSetTimerResolution", SetLastError = true)]
        private static extern int NtSetTimerResolution(int DesiredResolution, bool SetResolution, out int CurrentResolution);

        [STAThread]
        static void Main()
        {
            AppBootstrap.Initialize();

            // 단일 인스턴스 실행 보장.
            // 정상 종료 직후 Mutex가 아직 완전히 해제되지 않은 찰나를 대비해, 소유권을
            // 얻을 때까지 300 ms 간격으로 최대 6회 재시도한다.
            bool createdNew = false;
            Mutex mutex = null;
            // At most six attempts with a 300 ms sleep after each failure, so a second copy waits
            // about 1.8 s before deferring. Each earlier handle is disposed, so only the last
            // Mutex stays open.
            for (int attempt = 0; attempt < 6 && !createdNew; attempt++)
            {
                mutex?.Dispose();
                mutex = new Mutex(true, SingleInstanceMutexName, out createdNew);
                if (!createdNew) Thread.Sleep(300);
            }
            if (!createdNew)
            {
                // 이미 실행 중 → 전용 이벤트로 기존 인스턴스에 "창 표시"를 요청한다. (실패해도 무해)
                try
                {
                    // OpenExisting throws if the running copy has not created the event yet, and
                    // the catch turns that into a no-op.
                    using (var ev = EventWaitHandle.OpenExisting(ShowEventName))
                        ev.Set();
                }
                catch { }
                MainForm.LoadSettings();
                if (mutex != null) mutex.Dispose();
                return;
            }

            // 하드웨어 타이밍을 위해 타이머 정밀도를 강제로 0.5ms(5000)로 높입니다.
            int current;
            // The return status is not checked. If the call fails, the app keeps the default timer
            // resolution.
            NtSetTimerResolution(5000, true, out current);

            // The event is auto-reset, so each wait consumes one signal. Several Set calls made
            // before the listener wakes collapse into a single show.
            EventWaitHandle showEvent = new EventWaitHandle(false, EventResetMode.AutoReset, ShowEventName);
            try
            {
                MainForm controller = new MainForm();

                // 전용 "창 표시 요청" 대기 스레드 — 커널 이벤트 대기 + 콜백만 실행
                Thread showThread = new Thread(() =>
                {
                    while (true)
                    {
                        try { showEvent.WaitOne(); }
                        catch { break; } // 앱 종료로 핸들 Dispose 시 탈출

                        try { controller.RunOnUiThread(); }
                        catch { break; } // 폼 핸들 파괴(정상 종료) 후 Invoke 예외
                    }
                });
                // As a background thread, it does not keep the process alive after Application.Run
                // returns.
                showThread.IsBackground = true;
                showThread.Name = "G-Macro window-show listener";
                showThread.Start();

                Application.Run(controller);
            }
            finally
            {
                if (showEvent != null) showEvent.Dispose();
            }

            // The mutex was taken with initiallyOwned on this thread, so it has to be released
            // here on the same thread.
            try { mutex?.ReleaseMutex(); } catch { }
            if (mutex != null) mutex.Dispose();
        }
    }
}
