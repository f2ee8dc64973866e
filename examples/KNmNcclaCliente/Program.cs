// Hace lo que hace el cliente Delphi por COM: crea KNmNccla, se conecta, inicia sesión y usa un proveedor.
// Uso: KNmNcclaCliente <host:port> <servicio> <usuario> <clave> <proveedor> <registro>
using System;
using KNmNcclaBD;

KNmNccla kactus = new KNmNccla();
kactus.Set_Appserver(args[0], args[1]);

Object datos;
String error;
// A result of 1 is a failed login; its message is printed and the exit code is 1.
if (kactus.ProgramLogin(new Object[] { args[2], args[3] }, out datos, out error) == 1)
{
    Console.WriteLine(error);
    kactus.Dispose();
    return 1;
}
Console.WriteLine("Fecha del servidor: " + kactus.BuscarFechaServidor());

int errores;
int registros;
Object owner = null;
Object parametros = DBNull.Value;
kactus.AS_ApplyUpdates(args[4], args[5], -1, out errores, ref owner);
// A Count of -1 asks for every record.
Object sal = kactus.AS_GetRecords(args[4], -1, out registros, 0, "", ref parametros, ref owner);
Console.WriteLine(registros);
Console.WriteLine(sal);

kactus.Dispose();
return 0;
