using System;
using System.IO;
using RalvaVio.Automation.Library.HxDriverLib.Messaging;

// Reads the request message file named on the command line and prints the reply a driver sends
// back with the request's parameters as its data.
class Program
{
    static void Main(string[] args)
    {
        ReqMessage request = new ReqMessage(File.ReadAllText(args[0]));
        Console.WriteLine("method: " + request.Method);
        Console.WriteLine("parameters: " + request.Parameters);

        DataObjectMessage reply = new DataObjectMessage(request, request.Parameters);
        Console.WriteLine("reply: " + reply);
    }
}
