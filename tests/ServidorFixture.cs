namespace KNmFaPGeBD.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;

    /// <summary>
    /// Runs the built stand-in application server with mono on a free loopback port, with the
    /// providers Clientes and Pedidos, and keeps the lines it prints.
    /// </summary>
    public sealed class ServidorFixture : IDisposable
    {
        private readonly List<string> lineas = new List<string>();
        private Process proceso;

        public ServidorFixture()
        {
            this.Puerto = PuertoLibre();
            this.Iniciar();
        }

        /// <summary>
        /// A loopback port on which nothing listens.
        /// </summary>
        public static string PuertoLibre()
        {
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            string puerto = ((IPEndPoint)libre.LocalEndpoint).Port.ToString();
            libre.Stop();
            return puerto;
        }

        public string Puerto { get; }

        /// <summary>
        /// Starts the server and waits for its listening line. The lines of an earlier run are dropped.
        /// </summary>
        public void Iniciar()
        {
            lock (this.lineas)
            {
                this.lineas.Clear();
            }
            string configuracion = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;
            string exe = Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "stubs", "AppServer", "bin", configuracion, "net48", "AppServer.exe");
            ProcessStartInfo inicio = new ProcessStartInfo("mono") { RedirectStandardOutput = true, UseShellExecute = false };
            foreach (string argumento in new[] { exe, this.Puerto, "Clientes", "Pedidos" })
            {
                inicio.ArgumentList.Add(argumento);
            }
            this.proceso = Process.Start(inicio);
            this.proceso.OutputDataReceived += (sender, e) =>
            {
                lock (this.lineas)
                {
                    this.lineas.Add(e.Data);
                }
            };
            this.proceso.BeginOutputReadLine();
            this.EsperarLinea("Escuchando en net.tcp://localhost:" + this.Puerto);
        }

        /// <summary>
        /// Waits until the server has printed <paramref name="veces"/> lines holding <paramref name="texto"/>.
        /// </summary>
        public void EsperarLinea(string texto, int veces = 1)
        {
            for (int i = 0; i < 300; i++)
            {
                lock (this.lineas)
                {
                    if (this.lineas.Count(linea => linea != null && linea.Contains(texto)) >= veces)
                    {
                        return;
                    }
                }
                Thread.Sleep(100);
            }
            throw new TimeoutException("El servidor no imprimio: " + texto);
        }

        /// <summary>
        /// Stops the server's process.
        /// </summary>
        public void Detener()
        {
            this.proceso.Kill();
            this.proceso.WaitForExit();
        }

        /// <summary>
        /// Pauses (STOP) or resumes (CONT) the server's process.
        /// </summary>
        public void Senal(string senal)
        {
            Process.Start("kill", "-" + senal + " " + this.proceso.Id).WaitForExit();
        }

        public void Dispose()
        {
            this.Detener();
        }
    }
}
