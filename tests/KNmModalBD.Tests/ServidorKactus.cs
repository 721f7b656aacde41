/*
 * Runs KactusServer.exe under mono as a child process on a port the OS picks, waits until it
 * reports it is listening, and can kill and restart it on that same port so clients made earlier
 * still reach it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace KNmModalBD.Tests
{
    // Starts the stand-in Kactus server (stubs/KactusServer) with mono on a free port of this machine.
    public class ServidorKactus : IDisposable
    {
        /// <summary>
        /// Resolved against the test assembly's folder; the five .. steps must match that folder's
        /// depth below the directory that holds stubs.
        /// </summary>
        private static readonly string Exe = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory,
            "../../../../../stubs/KactusServer/bin/Debug/net48/KactusServer.exe"));

        private Process proceso;

        public int Puerto { get; }

        public ServidorKactus()
        {
            // Binding port 0 lets the OS choose a free port; the listener is stopped at once so
            // the server process can bind it.
            var libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            Puerto = ((IPEndPoint) libre.LocalEndpoint).Port;
            libre.Stop();
            Iniciar();
        }

        private void Iniciar()
        {
            var escuchando = new ManualResetEventSlim();
            proceso = new Process
            {
                StartInfo = new ProcessStartInfo("mono", Exe + " " + Puerto)
                    {RedirectStandardOutput = true, RedirectStandardError = true}
            };
            proceso.OutputDataReceived += (s, e) =>
            {
                // The server prints a line containing escuchando after host.Open, so this marks
                // the endpoint as ready.
                if (e.Data != null && e.Data.Contains("escuchando")) escuchando.Set();
            };
            proceso.Start();
            proceso.BeginOutputReadLine();
            // Standard error is read too, so the child never blocks on a full pipe.
            proceso.BeginErrorReadLine();
            // Gives up after 30 seconds, for example when the server exits or never opens its
            // endpoint.
            if (!escuchando.Wait(TimeSpan.FromSeconds(30)))
                throw new InvalidOperationException("El servidor Kactus no escucha en el puerto " + Puerto);
        }

        public void Reiniciar()
        {
            // Puerto is kept, so KNmModal instances from Conectar reach the new process, which
            // starts with no logins and no providers.
            Dispose();
            Iniciar();
        }

        public KNmModal Conectar()
        {
            var modal = new KNmModal();
            modal.Set_Appserver("localhost", Puerto.ToString());
            return modal;
        }

        public void Dispose()
        {
            // Kill(true) ends the whole process tree, and WaitForExit blocks until it is gone
            // before the handle is released.
            proceso.Kill(true);
            proceso.WaitForExit();
            proceso.Dispose();
        }
    }
}
