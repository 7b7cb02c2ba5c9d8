/*
 * Passes the command-line arguments to HyperVEventExporter.Run and discards any exception it
 * throws.
 */
namespace HyperVEventCollection
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                new HyperVEventExporter().Run(args);
            }
            catch
            {

            }
        }
    }
}
