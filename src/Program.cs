using System;
using System.Text;
using System.Net;
using System.Net.Sockets;

namespace Service
{
    class Program
    {
        static void Main(string[] args)
        {
            // Port number
            int port = 1338;

            // Create the TCP listener endpoint
            IPEndPoint endpoint = new IPEndPoint(IPAddress.Any, port);

            // Create the TCP listener
            TcpListener listener = new TcpListener(endpoint);

            // An exception from the listener ends the whole service; one from a client's stream
            // ends that client only.
            try
            {
                // Start the listener
                listener.Start();
                Console.WriteLine("Started listener on port " + port);

                while (true)
                {
                    // Accept a new client
                    TcpClient client = listener.AcceptTcpClient();
                    NetworkStream stream = client.GetStream();
                    Console.WriteLine("Conencted to new client");

                    // Prepare the greeting to send to the client
                    string output = "Hello ! You got a password for me ?" + '\n';
                    byte[] bytesToClient = Encoding.UTF8.GetBytes(output);

                    // Buffer to store the response bytes.
                    byte[] bytesFromClient = new byte[100];

                    // Clients are served one at a time, and the next AcceptTcpClient waits until
                    // this loop ends.
                    try
                    {
                        while (true)
                        {
                            // Send Hello to client
                            stream.Write(bytesToClient, 0, bytesToClient.Length);

                            // Read the client response
                            int read = stream.Read(bytesFromClient, 0, bytesFromClient.Length);
                            // Read returns 0 only once the client has closed its side, so this client
                            // is dropped.
                            if (read == 0)
                                break;

                            // Decode it's answer
                            string answer = Encoding.UTF8.GetString(bytesFromClient, 0, read).Trim();
                            // The match is exact and case-sensitive after trimming whitespace such as
                            // the trailing newline; any other answer resends the greeting.
                            if (answer == "PASSWORD_PLACEHOLDER")
                            {
                                // This overwrites the greeting bytes, but the loop exits right after
                                // and the greeting is rebuilt for the next client.
                                bytesToClient = Encoding.UTF8.GetBytes("Good job ! Here's your flag : FLAG_PLACEHOLDER");
                                stream.Write(bytesToClient, 0, bytesToClient.Length);
                                break;
                            }
                        }
                    }
                    catch
                    {
                        // A broken connection drops this client
                    }

                    client.Close();
                }
            }
            catch (Exception e)
            {
                // A listener that fails, such as on a port already in use, ends the service with an error
                Console.Error.WriteLine(e.Message);
                Environment.ExitCode = 1;
            }

            finally
            {
                // This runs on every exit from the try, releasing the port.
                listener.Stop();
            }
        }
    }
}
