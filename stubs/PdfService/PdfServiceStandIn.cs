// Stand-in for the PDF conversion service that LabsakPdfClient calls (LabsakPdfClient.PdfService),
// which can't be had here. It hosts the client's own IPdfService contract on the address in
// App.config, converts with LibreOffice (soffice), merges with pdfunite (poppler-utils) and, as
// there is no mail server, writes each mail as an .eml into the folder "pickup" under the
// current directory.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.ServiceModel;
using LabsakPdfClient.PdfService;

namespace PdfService
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single)]
    public class PdfServiceStandIn : IPdfService
    {
        private readonly string work = Path.Combine(Path.GetTempPath(), "pdfservice-" + Process.GetCurrentProcess().Id);
        private readonly string pickup = Path.GetFullPath("pickup");

        static void Main()
        {
            using (ServiceHost host = new ServiceHost(new PdfServiceStandIn()))
            {
                host.Open();
                Console.WriteLine("PdfService listening on " + host.Description.Endpoints[0].Address);
                System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
            }
        }

        public OrderResponse OrderPdfConversion(RemoteFileInfo request)
        {
            string message;
            string pdf = Convert(Keep(request), out message);
            if (pdf == null)
                return new OrderResponse { OrderId = Guid.Empty, OrderMessage = message };
            return new OrderResponse { OrderId = Guid.NewGuid(), OrderMessage = "ok", PdfDocument = File.ReadAllBytes(pdf) };
        }

        public RemoteSimpleFileInfo1 UploadMergeFile(RemoteFileInfo request)
        {
            return new RemoteSimpleFileInfo1 { FileName = Path.GetFileName(Keep(request)) };
        }

        public OrderResponse OrderPdfConversions(PdfMergeJob request)
        {
            List<string> pdfs = new List<string>();
            foreach (RemoteSimpleFileInfo file in request.Fileinfos)
            {
                string message;
                string pdf = Convert(Path.Combine(work, Path.GetFileName(file.FileName)), out message);
                if (pdf == null)
                    return new OrderResponse { OrderId = Guid.Empty, OrderMessage = message };
                pdfs.Add(pdf);
            }
            string merged = Path.Combine(work, Guid.NewGuid() + ".pdf");
            string error;
            if (!Run("pdfunite", string.Join(" ", pdfs.Concat(new[] { merged }).Select(p => "\"" + p + "\"")), out error))
                return new OrderResponse { OrderId = Guid.Empty, OrderMessage = error };
            if (request.SendEmail)
            {
                Directory.CreateDirectory(pickup);
                using (MailMessage mail = new MailMessage("pdfservice@localhost", request.Email, request.FileFriendlyName, ""))
                using (SmtpClient smtp = new SmtpClient { DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory, PickupDirectoryLocation = pickup })
                {
                    mail.Attachments.Add(new Attachment(merged, "application/pdf") { Name = request.FileFriendlyName + ".pdf" });
                    smtp.Send(mail);
                }
            }
            return new OrderResponse { OrderId = Guid.NewGuid(), OrderMessage = "alt ok", PdfDocument = File.ReadAllBytes(merged) };
        }

        // Writes the received bytes under a new name that keeps the extension.
        private string Keep(RemoteFileInfo request)
        {
            Directory.CreateDirectory(work);
            string path = Path.Combine(work, Guid.NewGuid() + request.FileExtension);
            using (FileStream fs = File.Create(path))
                request.FileByteStream.CopyTo(fs);
            return path;
        }

        private string Convert(string file, out string message)
        {
            string pdf = Path.ChangeExtension(file, ".pdf");
            if (!File.Exists(file))
                message = "Finner ikke filen " + Path.GetFileName(file);
            else if (Run("soffice", "-env:UserInstallation=file://" + work + "/profile --headless --convert-to pdf --outdir \"" + work + "\" \"" + file + "\"", out message) && File.Exists(pdf))
                return pdf;
            else if (message == "")
                message = "Kunne ikke konvertere " + Path.GetFileName(file);
            return null;
        }

        private static bool Run(string program, string arguments, out string error)
        {
            ProcessStartInfo info = new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true };
            using (Process process = Process.Start(info))
            {
                process.StandardOutput.ReadToEnd();
                error = process.StandardError.ReadToEnd().Trim();
                process.WaitForExit();
                return process.ExitCode == 0;
            }
        }
    }
}
