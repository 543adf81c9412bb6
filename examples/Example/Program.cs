/*
 * Runs the certificate client through a full cycle against the services named in sailplay.json,
 * then drives the plug-in as a host would and prints what each step returns.
 */
using System;
using System.IO;
using System.Linq;
using Clients.Certificates.Clients;
using LazyCache;
using Newtonsoft.Json;
using Plugin.App;
using Plugin.App.Models.Configs;
using Plugin.App.Wpf.ViewModels;
using ReactiveUI;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using RestSharp;
using Serilog;

namespace Example
{
    /// <summary>
    /// Needs the stand-in server running. Part 1 uses the certificate client on its own; part 2
    /// plays the host that loads the plug-in.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            // sailplay.json must sit beside the executable; the plug-in is later given the same
            // path.
            var configPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sailplay.json");
            var config = JsonConvert.DeserializeObject<SailPlayPluginConfig>(File.ReadAllText(configPath));

            var client = new CertificatesClient(config.CertificatesConfig, Log.Logger, new CachingService());
            Print("Certificate by code", client.GetCertificateByCode("4000100020003001", "123"));
            var guest = client.GetGuestCertificates("79991112233");
            Print("Guest certificates", guest);
            // Every certificate the guest owns feeds both holds, by id.
            var ids = guest.Data.Certificates.Select(c => c.Id.ToString()).ToList();
            // A fresh order reference per run, so holds and captures from earlier runs are not
            // mixed in.
            var orderRef = "example-" + Guid.NewGuid();
            // Holds 3500 for the order, then captures those holds and refunds the capture under
            // the same reference.
            Print("Hold", client.CreateHold(ids, 3500, orderRef, "1", "Main hall"));
            Print("Capture", client.Capture(orderRef, "1", "Main hall"));
            Print("Refund", client.Refund(orderRef));
            var releasedRef = "example-" + Guid.NewGuid();
            // A second reference is held for 500 and released without capture.
            Print("Another hold", client.CreateHold(ids, 500, releasedRef, "1", "Main hall"));
            Print("Release", client.Release(releasedRef));

            // FrontHost serves as both the operation service and the view manager.
            var host = new FrontHost();
            using (var plugin = new SailPlayPlugin(host, configPath))
            {
                var screen = plugin.ShowActionChoice(new Order(), host, e => Console.WriteLine("Screen closed: " + e.Message));
                // The cast holds because ShowActionChoice navigated to an ActionChoiceViewModel
                // first.
                var actionChoice = (ActionChoiceViewModel)screen.Router.GetCurrentViewModel();
                Console.WriteLine("Screen: " + actionChoice.UrlPathSegment);
                Console.WriteLine("RegistrationEnabled: " + actionChoice.RegistrationEnabled);
                Console.WriteLine("CanAddAnonymousCertificate: " + actionChoice.CanAddAnonymousCertificate);
                // Subscribe runs the command.
                actionChoice.CertificateCommand.Execute().Subscribe();
                Console.WriteLine("After the certificate command: " + screen.Router.GetCurrentViewModel().UrlPathSegment);
            }
        }

        private static void Print<T>(string title, RestResponse<T> response)
        {
            // On failure the status code prints as a number, 0 when no answer arrived.
            Console.WriteLine(title + ": " + (response.IsSuccessful
                ? JsonConvert.SerializeObject(response.Data)
                : "failed, " + (int)response.StatusCode + " " + response.ErrorMessage));
        }
    }
}
