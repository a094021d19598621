using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Xunit;

namespace Service
{
    public class ServiceTests
    {
        const string Greeting = "Hello ! You got a password for me ?";

        static ServiceTests()
        {
            // Run the real Main once for the whole run, in the background
            MethodInfo main = Assembly.Load("Program").EntryPoint;
            new Thread(() => main.Invoke(null, new object[] { new string[0] })) { IsBackground = true }.Start();
        }

        static TcpClient Connect()
        {
            // Retry while the listener starts, then give up
            for (int i = 0; ; i++)
            {
                try
                {
                    return new TcpClient("127.0.0.1", 1338) { ReceiveTimeout = 5000 };
                }
                catch (SocketException) when (i < 50)
                {
                    Thread.Sleep(100);
                }
            }
        }

        static void Send(TcpClient client, string line)
        {
            // Send one answer line
            client.GetStream().Write(Encoding.UTF8.GetBytes(line + "\n"));
        }

        [Fact]
        public void RightPasswordGetsFlagAfterWrongOne()
        {
            // Greeting, wrong answer, greeting again
            using TcpClient client = Connect();
            StreamReader reader = new StreamReader(client.GetStream());
            Assert.Equal(Greeting, reader.ReadLine());
            Send(client, "wrong");
            Assert.Equal(Greeting, reader.ReadLine());

            // The password gets the flag, then the server closes
            Send(client, "PASSWORD_PLACEHOLDER");
            Assert.Equal("Good job ! Here's your flag : FLAG_PLACEHOLDER", reader.ReadLine());
            Assert.Null(reader.ReadLine());
        }

        [Fact]
        public void ResetClientLeavesServiceRunning()
        {
            // A client reads the greeting, then resets its connection
            TcpClient reset = Connect();
            Assert.Equal(Greeting, new StreamReader(reset.GetStream()).ReadLine());
            reset.Client.Close(0);

            // The next client is still greeted
            using TcpClient next = Connect();
            Assert.Equal(Greeting, new StreamReader(next.GetStream()).ReadLine());
        }
    }
}
