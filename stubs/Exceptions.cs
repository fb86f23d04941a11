// Stand-in for the pendant SDK's exceptions and exception helpers (DRAVEVIO.Robotics and
// DRAVEVIO.Robotics.Dcl.ExceptionHelp): handled exceptions are logged to standard error.
using System;

namespace DRAVEVIO.Robotics
{
    public class GeneralException : Exception
    {
        public GeneralException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    public class BaseException : Exception
    {
        public BaseException(string message, string method, string location, string additionalinfo)
            : base(string.Format("{0}.{1}: {2} {3}", location, method, message, additionalinfo))
        {
        }

        public BaseException(Exception exception, string method, string location, string additionalinfo)
            : base(string.Format("{0}.{1}: {2} {3}", location, method, exception.Message, additionalinfo), exception)
        {
        }
    }
}

namespace DRAVEVIO.Robotics.Dcl
{
    public static class ExceptionHelp
    {
        /// <summary>
        /// Logs the exception and goes on.
        /// </summary>
        public static void HandleException(this object sender, string method, Exception e)
        {
            Console.Error.WriteLine("{0}.{1}: {2}", sender as string ?? sender.GetType().Name, method, e);
        }

        public static void GenerateException(this object sender, string method, Exception e)
        {
            throw new GeneralException(string.Format("{0}.{1}: {2}", sender.GetType().Name, method, e.Message), e);
        }

        public static void ReThrowException(this object sender, string method, Exception e)
        {
            throw e;
        }
    }
}
