// Stand-in for the Dynamo host, not Dynamo: the logger.
using System;

namespace Dynamo.Logging
{
    public interface ILogger
    {
        void Log(string tag, string message);
    }

    public class DynamoLogger : ILogger
    {
        public void Log(string tag, string message)
        {
            Console.WriteLine($"{tag}: {message}");
        }
    }
}
