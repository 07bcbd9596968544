// Stand-in for the CAD host's command line; not the real host. It opens a drawing from the stand-in's
// JSON file as the active document, loads a plug-in assembly, finds the commands named by its
// [CommandClass] and [CommandMethod] attributes, and runs each command name typed at the prompt.
//   mono CadHost.exe <drawing.json> <plug-in.dll>
using System;
using System.Collections.Generic;
using System.Reflection;
using Autodesk.AutoCAD.Runtime;
using Core = Autodesk.AutoCAD.ApplicationServices.Core;

namespace CadHost
{
    public static class Program
    {
        // Windows Forms (the plug-in's dialogs) runs on this STA thread
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("Usage: CadHost <drawing.json> <plug-in.dll>");
                return 2;
            }
            Core.Application.DocumentManager.Open(args[0]);

            var comandos = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);
            foreach (var classe in Assembly.LoadFrom(args[1]).GetCustomAttributes<CommandClassAttribute>())
                foreach (var metodo in classe.Type.GetMethods())
                    foreach (var comando in metodo.GetCustomAttributes<CommandMethodAttribute>())
                        comandos[comando.GlobalName] = metodo;

            // Uma instância de cada classe de comandos para o documento, mantida entre comandos
            var instancias = new Dictionary<Type, object>();
            while (true)
            {
                Console.Write("\nCommand: ");
                string nome = Console.ReadLine()?.Trim();
                if (nome == null) return 0;
                if (nome.Length == 0) continue;
                if (!comandos.TryGetValue(nome, out MethodInfo metodo))
                {
                    Console.WriteLine($"Unknown command \"{nome}\".");
                    continue;
                }
                object alvo = null;
                if (!metodo.IsStatic && !instancias.TryGetValue(metodo.DeclaringType, out alvo))
                    instancias[metodo.DeclaringType] = alvo = Activator.CreateInstance(metodo.DeclaringType);
                metodo.Invoke(alvo, null);
            }
        }
    }
}
