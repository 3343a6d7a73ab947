namespace TaldeTix
{
    using BeltaNex;

    /// <summary>
    /// Starts the daily check; the foreground thread of StartTask keeps the process running.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            AutoCheckDailyService service = new AutoCheckDailyService();
            service.StartTask();
        }
    }
}
