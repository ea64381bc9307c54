/* Stand-in for ntdll.dll's NtSetTimerResolution, which Program.Main calls. Under Mono the
   project's build compiles this file into libntdll.so beside the exe. It reports the asked
   resolution as the current one and returns STATUS_SUCCESS (0). */
int NtSetTimerResolution(int desired, int set, int *current)
{
    *current = desired;
    return 0;
}
