// Does the Delphi MIDAS client's part: creates KNmModal, connects it, logs in, applies one value
// to a provider, reads it back and asks the server's date.
// Usage: dotnet run -- HOST PORT USER PROVIDER VALUE
using System;
using KNmModalBD;

namespace ClienteKNmModal
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            var modal = new KNmModal();
            // args[0] is the host and args[1] the port; the channel is built here, but nothing is
            // sent until the first call.
            modal.Set_Appserver(args[0], args[1]);
            object dataOut;
            string txtError;
            var login = modal.ProgramLogin(new object[] {args[2]}, out dataOut, out txtError);
            Console.WriteLine("ProgramLogin: " + login);
            // 1 means the login failed, including when no server answers; txtError then holds the
            // reason.
            if (login == 1)
            {
                Console.WriteLine("Error: " + txtError);
                modal.Dispose();
                return;
            }
            int errorCount, recsOut;
            object ownerData = null, parametros = DBNull.Value;
            modal.AS_ApplyUpdates(args[3], args[4], 0, out errorCount, ref ownerData);
            Console.WriteLine("AS_ApplyUpdates: errores " + errorCount);
            // A Count of -1 asks for every record; the result is cast because the records come
            // back as an object array.
            var registros = (object[]) modal.AS_GetRecords(args[3], -1, out recsOut, 0, null, ref parametros, ref ownerData);
            Console.WriteLine("AS_GetRecords: " + recsOut + " registros: " + string.Join(", ", registros));
            Console.WriteLine("BuscarFechaServidor: " + modal.BuscarFechaServidor());
            modal.Dispose();
        }
    }
}
