// The library's example: describe a server, build the recipients, send raw message bytes over
// SMTP and print the conversation, try to compose a SmtpMail (it stops at the licence check), and
// hand the same message to the local mail service through the pipe agent.
//   dotnet run --project example -- HOST PORT INSTANCE
using System;
using System.Text;
using System.Threading.Tasks;
using CalsaFen;
using EASendMailSvcAgent;

static class Program
{
    static async Task<int> Main(string[] args)
    {
        if (args.Length < 3)
        {
            Console.Error.WriteLine("usage: Example HOST PORT INSTANCE");
            return 2;
        }

        SmtpServer server = new SmtpServer(args[0], int.Parse(args[1]));
        AddressCollection recipients = new AddressCollection("\"Smith, Ann\" <ann@example.org>; bob@example.net");
        MailAddress from = new MailAddress("Example", "example@example.com");
        byte[] message = Encoding.UTF8.GetBytes(
            "From: " + from + "\r\nTo: " + recipients + "\r\nSubject: Hello\r\n\r\nHello from the example.\r\n");

        SmtpClient client = new SmtpClient();
        await client.SendRawMailAsync(server, message, from, recipients);
        Console.WriteLine("== SMTP conversation");
        Console.WriteLine(client.SmtpConversation);

        try
        {
            new SmtpMail("TryIt");
        }
        catch (Exception e)
        {
            Console.WriteLine("== new SmtpMail(\"TryIt\") stops at the licence check: " + e.GetType().Name);
        }

        new Agent().Send(args[2], message);
        Console.WriteLine("== handed to the mail service, instance " + args[2]);
        return 0;
    }
}
