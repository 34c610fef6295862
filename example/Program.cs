/*
 * Reads pipe-separated command lines from standard input and makes one KNmPlipr call per line,
 * printing one result line for each. Main owns the single connection and the read loop. Call
 * splits a line, picks the member by its first field and hands the remaining fields out in order.
 * Show and Print format the return value and the out or ref values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using KNmPliprBD;

namespace Example
{
    /// <summary>
    /// Does the client program's part: Set_Appserver(host, port), then one call per input line,
    /// "Member|arg|arg", printing the return value and each out or ref value.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            KNmPlipr plipr = new KNmPlipr();
            // args[0] is the host and args[1] is the port. The connection is made once, and every
            // line reuses this object until input ends.
            plipr.Set_Appserver(args[0], args[1]);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim().Length == 0)
                {
                    continue;
                }
                // The catch is per line, so an error such as int.Parse on a missing field prints
                // as "System.FormatException: ..." and reading goes on.
                try
                {
                    Call(plipr, line);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.GetType().FullName + ": " + e.Message);
                }
            }
            // This is reached only when standard input ends.
            plipr.Dispose();
        }

        private static void Call(KNmPlipr plipr, string line)
        {
            Queue<string> a = new Queue<string>(line.Split('|'));
            string member = a.Dequeue();
            // A missing field reads as "", so a short line is still sent, with empty strings.
            Func<string> next = () => a.Count > 0 ? a.Dequeue() : "";
            // What is left goes as object[]; nothing left is what a COM caller sends for an empty variant.
            Func<object> rest = () => a.Count > 0 ? (object)a.Cast<object>().ToArray() : DBNull.Value;
            // owner starts null because it is passed by ref and must be definitely assigned.
            // rest() copies the queue without emptying it, so each case reads its next() fields
            // first and calls rest() last.
            object data, owner = null, param;
            string text, provider;
            int count;
            switch (member)
            {
                case "ProgramLogin":
                    Print(plipr.ProgramLogin(rest(), out data, out text), data, text);
                    break;
                case "Generic":
                    Print(plipr.Generic(rest(), out data), data);
                    break;
                case "BuscarFechaServidor":
                    Print(plipr.BuscarFechaServidor());
                    break;
                case "ActualizarSalidas":
                    plipr.ActualizarSalidas(next());
                    Print();
                    break;
                case "BuscarPathProgramaArreglo":
                    // Because of this reading order, the line is
                    // "BuscarPathProgramaArreglo|p=1|ADM|ana|NOM|CON", which sends the programs
                    // {NOM, CON}, even though the call takes them first.
                    string stParams = next(), tipUsua = next(), codUsua = next();
                    plipr.BuscarPathProgramaArreglo(rest(), stParams, tipUsua, codUsua, out data);
                    Print(data);
                    break;
                case "GenerarRMT":
                    Print(plipr.GenerarRMT(rest()));
                    break;
                case "AsignaEmpresa":
                    plipr.AsignaEmpresa(rest());
                    Print();
                    break;
                case "EjecutarSQL":
                    Print(plipr.EjecutarSQL(rest(), out data, out text), data, text);
                    break;
                case "AS_ApplyUpdates":
                    provider = next();
                    string delta = next();
                    Print(plipr.AS_ApplyUpdates(provider, delta, int.Parse(next()), out count, ref owner), count, owner);
                    break;
                case "AS_GetRecords":
                    provider = next();
                    // For example, "AS_GetRecords|emp|-1|0|all|a|b" sends Params {a, b}; with no
                    // trailing fields, Params is DBNull.Value. param is printed after the call, so
                    // it shows what came back by ref.
                    int recs = int.Parse(next()), options = int.Parse(next());
                    text = next();
                    param = rest();
                    Print(plipr.AS_GetRecords(provider, recs, out count, options, text, ref param, ref owner), count, param, owner);
                    break;
                case "AS_DataRequest":
                    provider = next();
                    Print(plipr.AS_DataRequest(provider, rest()));
                    break;
                case "AS_GetProviderNames":
                    Print(plipr.AS_GetProviderNames());
                    break;
                case "AS_GetParams":
                    Print(plipr.AS_GetParams(next(), ref owner), owner);
                    break;
                case "AS_RowRequest":
                    provider = next();
                    string row = next();
                    Print(plipr.AS_RowRequest(provider, row, int.Parse(next()), ref owner), owner);
                    break;
                case "AS_Execute":
                    provider = next();
                    text = next();
                    // Here Params is a single string field, not an array.
                    param = next();
                    plipr.AS_Execute(provider, text, ref param, ref owner);
                    Print(param, owner);
                    break;
                default:
                    Console.WriteLine("unknown member " + member);
                    break;
            }
        }

        /// <summary>
        /// Nested arrays print recursively in braces, such as {a, {1, 2}}. Null and DBNull print by
        /// name, so they differ from an empty string.
        /// </summary>
        private static string Show(object value)
        {
            object[] array = value as object[];
            if (array != null)
            {
                return "{" + string.Join(", ", array.Select(Show)) + "}";
            }
            return value == null ? "null" : value is DBNull ? "DBNull" : Convert.ToString(value);
        }

        /// <summary>
        /// The void members pass no values and print "ok". Otherwise the return value comes first,
        /// then the out and ref values in argument order, joined by " | ".
        /// </summary>
        private static void Print(params object[] values)
        {
            Console.WriteLine(values.Length == 0 ? "ok" : string.Join(" | ", values.Select(Show)));
        }
    }
}
