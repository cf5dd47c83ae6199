/*
 * Logs in to the application server named on the command line through KBpCapSS, fetches records
 * for one provider, then asks for the provider names and the server's date, and prints each
 * answer. The using block disposes the client when the run ends.
 */
using System;
using System.Linq;
using KBpCapSSBD;

namespace Example
{
    /// <summary>
    /// Calls KBpCapSS as a COM client would: dotnet run --project example -- host port user.
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            using (var server = new KBpCapSS())
            {
                server.Set_Appserver(args[0], args[1]);
                object loginOut;
                string error;
                var code = server.ProgramLogin(new object[] { args[2] }, out loginOut, out error);
                Console.WriteLine("ProgramLogin: " + code + " " + Show(loginOut) + " " + error);

                object parameters = new object[] { "01", 2 };
                object ownerData = "ejemplo";
                int recsOut;
                // This is printed before the call because, as the tests check, KBpCapSS hands
                // Params back as an empty string.
                Console.WriteLine("AS_GetRecords sends: " + Show(parameters));
                var records = server.AS_GetRecords("Empleados", -1, out recsOut, 0, "SELECT * FROM empleados", ref parameters, ref ownerData);
                Console.WriteLine("AS_GetRecords got: " + Show(records) + ", RecsOut " + recsOut);

                Console.WriteLine("AS_GetProviderNames: " + server.AS_GetProviderNames());
                Console.WriteLine("BuscarFechaServidor: " + server.BuscarFechaServidor());
            }
        }

        /// <summary>
        /// Writes a value, and the elements of an array in braces.
        /// </summary>
        private static string Show(object value)
        {
            var array = value as object[];
            // Recurses into nested arrays, so {"SELECT …", {"01", 2}} prints as {SELECT …, {01,
            // 2}}; a null prints as an empty string.
            return array == null ? Convert.ToString(value) : "{" + string.Join(", ", array.Select(Show)) + "}";
        }
    }
}
