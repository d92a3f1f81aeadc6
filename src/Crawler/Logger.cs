namespace Crawler
{
    public delegate void FileLoggedHandler(string nameOfFileLogged);

    public class Logger
    {
        // Subscribe to me in order to display a status once a file has been logged
        public static event FileLoggedHandler FileLogged;

        public static void LogFile(string fileName)
        {
            // Without subscribers the event is null, so invoking it unchecked would throw.
            if (FileLogged != null) FileLogged(fileName);
        }
    }
}
