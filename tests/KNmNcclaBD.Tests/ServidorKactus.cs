/*
 * Keeps one port for the fixture's whole life and runs the stub as a child process on it. Iniciar
 * returns only once the stub reports that it is listening. Reiniciar and Dispose kill the process,
 * and Pausar freezes or resumes it with Unix signals.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace KNmNcclaBD.Tests
{
    // Arranca el servidor Kactus de stubs/KNmNcclaWCF con mono en un puerto libre de 127.0.0.1.
    public class ServidorKactus : IDisposable
    {
        public readonly int Puerto;
        private Process proceso;

        public ServidorKactus()
        {
            // A listener on port 0 gets a free port from the system; the port is read and released
            // so mono can take it, and restarts reuse it.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            Puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            Iniciar();
        }

        private void Iniciar()
        {
            // Five levels up from the test output is taken as the repository root, where the
            // stub's Debug net48 build must already exist.
            String exe = Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "..",
                "stubs", "KNmNcclaWCF", "bin", "Debug", "net48", "KNmNcclaWCF.exe");
            ManualResetEventSlim escuchando = new ManualResetEventSlim();
            proceso = new Process();
            proceso.StartInfo = new ProcessStartInfo("mono", "\"" + exe + "\" " + Puerto) { RedirectStandardOutput = true };
            // The stub prints "Escuchando en ..." only after its host is open and its error
            // handlers are added, so this line means the stub is ready for connections.
            proceso.OutputDataReceived += (s, e) => { if (e.Data != null && e.Data.StartsWith("Escuchando")) escuchando.Set(); };
            proceso.Start();
            proceso.BeginOutputReadLine();
            if (!escuchando.Wait(TimeSpan.FromSeconds(30)))
            {
                throw new InvalidOperationException("El servidor Kactus no inició");
            }
        }

        public void Reiniciar()
        {
            Dispose();
            Iniciar();
        }

        // Detiene o reanuda el proceso, como un servidor que tarda en responder.
        public void Pausar(bool pausado)
        {
            // SIGSTOP freezes the process without closing its sockets, and SIGCONT resumes it.
            Process.Start("kill", (pausado ? "-STOP " : "-CONT ") + proceso.Id).WaitForExit();
        }

        public void Dispose()
        {
            // Waiting for exit frees the port before Reiniciar starts the next process.
            proceso.Kill();
            proceso.WaitForExit();
        }
    }
}
