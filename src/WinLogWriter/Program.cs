/*
 * Passes the command-line arguments to Runner and discards any exception it throws.
 */
namespace WinLogWriter
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                new Runner().Run(args);
            }
            catch
            {

            }
        }
    }
}
