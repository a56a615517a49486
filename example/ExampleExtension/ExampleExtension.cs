using System;
using TcHmiSrv.Core;
using TcHmiSrv.Core.General;
using TcHmiSrv.Core.Listeners;
using TcHmiSrv.Core.Listeners.RequestListenerEventArgs;
using TcHmiSrv.Core.Listeners.ShutdownListenerEventArgs;
using TcHmiSrv.Core.Tools.Management;

namespace ExampleExtension
{
    /// <summary>
    /// An example extension. Its RequestListener answers "Add" (the sum of the numbers written),
    /// "Count" (adds the number written to the configuration value "counter" and reads the new
    /// count) and "Notify" (sends a message with the text written); any other command gets an
    /// error. Its ShutdownListener stops answering requests.
    /// </summary>
    public class ExampleExtension : IServerExtension
    {
        private const uint UnknownCommand = 1;

        private readonly RequestListener _requestListener = new RequestListener();
        private readonly ShutdownListener _shutdownListener = new ShutdownListener();

        public ErrorValue Init()
        {
            _requestListener.OnRequest += OnRequest;
            _shutdownListener.OnShutdown += OnShutdown;
            return ErrorValue.HMI_SUCCESS;
        }

        private void OnRequest(object sender, OnRequestEventArgs e)
        {
            var host = TcHmiApplication.AsyncHost;
            foreach (Command command in e.Commands)
            {
                switch (command.Mapping)
                {
                    case "Add":
                        int sum = 0;
                        foreach (Value number in command.WriteValue)
                            sum += (int)number;
                        command.ReadValue = sum;
                        break;
                    case "Count":
                        int count = (int)host.GetConfigValue(e.Context, "counter") + (int)command.WriteValue;
                        command.Result = host.ReplaceConfigValue(e.Context, "counter", count);
                        command.ReadValue = count;
                        break;
                    case "Notify":
                        var message = new Message(e.Context, Severity.Info, "Notify");
                        message.Parameters["text"] = command.WriteValue;
                        command.Result = host.Send(e.Context, message);
                        break;
                    default:
                        command.ExtensionResult = UnknownCommand;
                        command.ResultString = $"Unknown command '{command.Mapping}'.";
                        break;
                }
            }
        }

        private void OnShutdown(object sender, OnShutdownEventArgs e)
        {
            Console.WriteLine("ExampleExtension: shutting down");
            _requestListener.OnRequest -= OnRequest;
        }
    }
}
