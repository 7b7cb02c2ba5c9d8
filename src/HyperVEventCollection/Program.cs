namespace HyperVEventCollection
{
    class Program
    {
        static void Main(string[] args)
        {
            // Every exception is swallowed, so failures produce no output.
            try
            {
                var r = new HyperVEventExporter();
                r.Run(args);
            }
            catch
            {

            }
        }
    }
}
