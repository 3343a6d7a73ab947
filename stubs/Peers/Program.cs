// Stand-in for the peers of AutoCheckDailyService, all on loopback: the IMS web service (each POST
// is recorded, printed with the JSON event it carried and answered with the number of events so
// far), the printer (each GET is answered with the consumable status document read from a file)
// and a mail server (SMTP through netDumbster; sender, recipients, subject and body are printed).
// Usage: Peers <imsPort> <printerPort> <smtpPort> [statusDocument]
namespace Peers
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text;
    using MimeKit;
    using netDumbster.smtp;

    class Program
    {
        static void Main(string[] args)
        {
            int imsPort = int.Parse(args[0]);
            int printerPort = int.Parse(args[1]);
            int smtpPort = int.Parse(args[2]);
            string statusDocument = args.Length > 3 ? args[3] : Path.Combine(AppContext.BaseDirectory, "ConsumableStatus.xml");

            SimpleSmtpServer smtpServer = Configuration.Configure().WithAddress(IPAddress.Loopback).WithPort(smtpPort).Build();
            smtpServer.MessageReceived += (sender, e) => PrintMail(e.Message);

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://localhost:{0}/", imsPort));
            listener.Prefixes.Add(string.Format("http://localhost:{0}/", printerPort));
            listener.Start();
            Console.WriteLine("Peers listening: IMS http://localhost:{0}/, printer http://localhost:{1}/, SMTP localhost:{2}", imsPort, printerPort, smtpPort);

            int events = 0;
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                HttpListenerRequest request = context.Request;
                string answer;
                if (request.Url.Port == imsPort && request.HttpMethod == "POST")
                {
                    using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
                    {
                        events++;
                        Console.WriteLine("IMS event {0}: {1}", events, reader.ReadToEnd());
                    }
                    answer = events.ToString();
                }
                else if (request.Url.Port == printerPort && request.HttpMethod == "GET")
                {
                    answer = File.ReadAllText(statusDocument);
                    Console.WriteLine("Printer status served: {0}", statusDocument);
                }
                else
                {
                    context.Response.StatusCode = 405;
                    answer = string.Empty;
                }

                byte[] data = Encoding.UTF8.GetBytes(answer);
                context.Response.ContentType = request.Url.Port == printerPort ? "text/xml; charset=utf-8" : "text/plain; charset=utf-8";
                context.Response.OutputStream.Write(data, 0, data.Length);
                context.Response.Close();
            }
        }

        static void PrintMail(SmtpMessage message)
        {
            MimeMessage mime = MimeMessage.Load(new MemoryStream(Encoding.UTF8.GetBytes(message.Data)));
            StringBuilder text = new StringBuilder();
            text.AppendFormat("Mail from {0} to {1}; subject: {2}", message.FromAddress, string.Join(", ", message.ToAddresses.Select(a => a.ToString())), mime.Subject);
            foreach (string line in mime.TextBody.Split('\n'))
            {
                text.AppendLine().Append("  ").Append(line.TrimEnd('\r'));
            }
            Console.WriteLine(text);
        }
    }
}
