// Hace el papel del programa Delphi: crea KSoLanvimex, se conecta al AppServer e inicia sesión.
// Uso: dotnet run --project examples/Cliente -- HOST PUERTO USUARIO CLAVE
using System;
using KSoLanvimexBD;

// Arguments are HOST, PORT, USER and PASSWORD in that order; with fewer than four, indexing args
// throws IndexOutOfRangeException.
var servidor = new KSoLanvimex();
servidor.Set_Appserver(args[0], args[1]);
var resultado = servidor.ProgramLogin(new object[] { args[2], args[3] }, out _, out var error);
Console.WriteLine("ProgramLogin: " + resultado + " " + error);
Console.WriteLine("BuscarFechaServidor: " + servidor.BuscarFechaServidor());
servidor.Dispose();
