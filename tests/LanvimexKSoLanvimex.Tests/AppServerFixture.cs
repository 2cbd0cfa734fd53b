using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace LanvimexKSoLanvimex.Tests
{
    // Arranca el AppServer de stubs/AppServer (ya compilado) con mono en un puerto libre y guarda lo que escribe.
    public class AppServerFixture : IDisposable
    {
        public string Puerto { get; }
        public List<string> Salida { get; } = new List<string>();
        private Process proceso;

        public AppServerFixture()
        {
            // Binding to port 0 lets the OS choose a free port, which is then released so the
            // AppServer can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Puerto = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
            listener.Stop();
            Iniciar();
        }

        public void Iniciar()
        {
            var raiz = new DirectoryInfo(AppContext.BaseDirectory);
            // This walks up from the test output folder to the solution file. If the file is never
            // found, Parent becomes null at the root and this throws.
            while (!File.Exists(Path.Combine(raiz.FullName, "Lanvimex.slnx")))
                raiz = raiz.Parent;
            // The AppServer has to be built beforehand as Debug for net48.
            var exe = Path.Combine(raiz.FullName, "stubs", "AppServer", "bin", "Debug", "net48", "AppServer.exe");
            proceso = new Process { StartInfo = new ProcessStartInfo("mono", exe + " " + Puerto) { RedirectStandardOutput = true } };
            // A null Data marks the end of the stream. The lock is needed because this handler
            // runs on another thread than EsperarLinea.
            proceso.OutputDataReceived += (s, e) => { if (e.Data != null) lock (Salida) Salida.Add(e.Data); };
            proceso.Start();
            proceso.BeginOutputReadLine();
            // This waits for the listening line for up to about 15 seconds, and the result is
            // ignored.
            EsperarLinea("escuchando");
        }

        public bool EsperarLinea(string texto)
        {
            // 300 tries of 50 ms each gives about 15 seconds before it returns false.
            for (int i = 0; i < 300; i++)
            {
                lock (Salida)
                    if (Salida.Any(l => l.Contains(texto)))
                        return true;
                Thread.Sleep(50);
            }
            return false;
        }

        // Detiene el proceso del servidor, que no responde hasta reanudarlo pasados los milisegundos dados.
        public Task Pausar(int milisegundos)
        {
            // The kill -STOP and -CONT signals only work on a Unix-like system.
            Process.Start("kill", "-STOP " + proceso.Id).WaitForExit();
            return Task.Delay(milisegundos).ContinueWith(_ => Process.Start("kill", "-CONT " + proceso.Id).WaitForExit());
        }

        // Tras una llamada abandonada por tiempo agotado, el AppServer bajo Mono tarda un minuto en aceptar conexiones nuevas.
        public void Reiniciar()
        {
            Detener();
            Iniciar();
        }

        public void Detener()
        {
            proceso.Kill();
            proceso.WaitForExit();
            // The output is cleared so that after a restart EsperarLinea only matches lines from
            // the new process, not an old "escuchando".
            lock (Salida) Salida.Clear();
        }

        public void Dispose()
        {
            Detener();
        }
    }
}
