/*
 * Data holder for one payment: its form, amount, dates and client, plus capture text and the
 * IdPoliza and ComisionId keys.
 */
using MySql.Data.MySqlClient;
using System;
using System.Windows;

namespace Lorleza.classes
{
    public class Pagar
    {
        public int Id { get; set; }
        public string Forma { get; set; }
        public decimal Cantidad { get; set; }
        public DateTime Fecha { get; set; }
        public Cliente Cliente { get; set; }
        // Para el extra de administrar pagos
        public string Captura { get; set; }
        public DateTime FechaPago { get; set; }
        public int IdPoliza { get; set; }
        public int ComisionId { get; set; }
    }
}
