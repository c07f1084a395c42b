// The phone stand-in's start: reads one command a line from standard input (typed, or a file piped
// in) and prints what the phone shows. Argument: the server's base address.
namespace Phone
{
    static class Program
    {
        static void Main(string[] args)
        {
            var apiUrl = args.Length > 0 ? args[0] : "http://127.0.0.1:5080/";
            if (!apiUrl.EndsWith("/")) apiUrl += "/";
            var properties = Environment.GetEnvironmentVariable("PHONE_PROPERTIES") ?? "phone-properties.json";
            var phone = new Phone(apiUrl, Path.GetFullPath(properties));
            Console.Write(phone.Output());
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                Console.Write(phone.Run(line));
                if (line.Trim() == "quit") break;
            }
            phone.Dispose();
        }
    }
}
