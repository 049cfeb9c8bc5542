// Plays the COM client: Example.exe host:port user password sql
using System;
using KNmPefieBD;

class Example
{
    static void Main(string[] args)
    {
        using (KNmPefie kactus = new KNmPefie())
        {
            kactus.Set_Appserver(args[0], "KNmPefie");
            object salida;
            string error;
            // args[1] and args[2] go as user and password; a nonzero result ends the program
            // before the SQL runs.
            int res = kactus.ProgramLogin(new object[] { args[1], args[2] }, out salida, out error);
            Console.WriteLine("ProgramLogin: " + res + " " + error);
            if (res != 0)
                return;
            Console.WriteLine("BuscarFechaServidor: " + kactus.BuscarFechaServidor());
            res = kactus.EjecutarSQL(new object[] { args[3] }, out salida, out error);
            // A null salida prints as an empty list, because string.Join would throw on a null
            // array.
            Console.WriteLine("EjecutarSQL: " + res + " " + error + " " + string.Join("|", (object[])salida ?? new object[0]));
        }
    }
}
