// Does what a COM caller does: example HOST PORT USER
using System;
using KNmAacumBD;

class Program
{
    /// <summary>
    /// Renders a value for the console: object arrays recursively as {a, b} with nested arrays as
    /// inner braces, strings in double quotes and DBNull by name, so {"r1", {1}} prints just like
    /// that; null gives an empty text through Convert.ToString.
    /// </summary>
    static string Show(object value)
    {
        object[] array = value as object[];
        if (array != null) return "{" + string.Join(", ", Array.ConvertAll(array, Show)) + "}";
        return value is string ? "\"" + value + "\"" : value is DBNull ? "DBNull" : Convert.ToString(value);
    }

    static void Main(string[] args)
    {
        KNmAacum server = new KNmAacum();
        // args[0] is the host and args[1] the port, both as text; args[2] is the user that logs in
        // and is later sent as the user code.
        server.Set_Appserver(args[0], args[1]);
        // owner and parameters go by ref into several calls below, so each call sees what the one
        // before left in them.
        object data, owner = "owner", parameters = DBNull.Value;
        string error;
        int result = server.ProgramLogin(new object[] { args[2] }, out data, out error);
        Console.WriteLine("ProgramLogin: " + result + " " + Show(data) + " " + error);
        // Both checks are needed: the tests show that a login with no reachable server still
        // returns 0 and reports the failure only through the error text.
        if (result != 0 || error != "") { server.Dispose(); return; }
        int count;
        Console.WriteLine("AS_ApplyUpdates: " + Show(server.AS_ApplyUpdates("clients", new object[] { "row1", "row2" }, 0, out count, ref owner)) + ", errors " + count);
        Console.WriteLine("AS_GetRecords: " + Show(server.AS_GetRecords("clients", -1, out count, 0, null, ref parameters, ref owner)) + ", " + count + " records, sent " + Show(owner) + ", Params '" + parameters + "'");
        Console.WriteLine("AS_GetProviderNames: " + Show(server.AS_GetProviderNames()));
        Console.WriteLine("AS_GetParams: " + Show(server.AS_GetParams("clients", ref owner)));
        Console.WriteLine("AS_RowRequest: " + Show(server.AS_RowRequest("clients", "row1", 1, ref owner)));
        Console.WriteLine("AS_DataRequest: " + Show(server.AS_DataRequest("clients", DBNull.Value)));
        // AS_Execute takes its parameters as a ref object, so the array travels boxed in
        // parameters.
        parameters = new object[] { 1 };
        server.AS_Execute("clients", "DELETE", ref parameters, ref owner);
        Console.WriteLine("AS_Execute: " + Show(owner));
        Console.WriteLine("Generic: " + server.Generic(new object[] { "a", "b" }, out data) + " " + Show(data));
        Console.WriteLine("BuscarFechaServidor: " + server.BuscarFechaServidor());
        server.ActualizarSalidas("P01");
        Console.WriteLine("ActualizarSalidas: done");
        server.BuscarPathProgramaArreglo(new object[] { "P01", "P02" }, "params", "A", args[2], out data);
        Console.WriteLine("BuscarPathProgramaArreglo: " + Show(data));
        Console.WriteLine("GenerarRMT: " + server.GenerarRMT(new object[] { "x", "y", "z" }));
        server.AsignaEmpresa(new object[] { "E01" });
        Console.WriteLine("AsignaEmpresa: done");
        Console.WriteLine("EjecutarSQL: " + server.EjecutarSQL(new object[] { "SELECT 1" }, out data, out error) + " " + Show(data) + " " + error);
        server.Dispose();
    }
}
