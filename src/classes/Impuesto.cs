/*
 * Describes a tax or charge that applies either as a percentage or as a fixed amount, with a flag
 * recording which of the two was set last, and deletes its row by Id through the borrarImpuesto
 * procedure.
 */
using MySql.Data.MySqlClient;
using System;
using System.Data;
using System.Text;

namespace Lorleza.classes
{
    public class Impuesto
    {
        public int Id { get; set; }
        public string Nombre { get; set; }
        public decimal _porcentaje { get; set; }
        public decimal Porcentaje
        {
            get { return _porcentaje; }
            set
            {
                this.BanderaPorcentaje = true; //Asignamos nuestra bandera
                _porcentaje = value;
            }
        }
        public decimal _cantidad { get; set; }
        public decimal Cantidad
        {
            // Read back rounded to two decimals with to-even rounding at the midpoint; for
            // example, 12.345 reads as 12.34 and 12.355 as 12.36.
            get { return Math.Round(_cantidad,2); }
            // Setting an amount clears both the flag and the percentage. Setting Porcentaje sets
            // the flag but leaves _cantidad as it was.
            set
            {
                this.BanderaPorcentaje = false; //Asignamos nuestra bandera
                this._porcentaje = 0;
                _cantidad = value;
            }
        }
        public bool BanderaPorcentaje { get; set; }
        //Extra para el metodo de la ventana de agregar poliza
        public bool Agregar { get; set; }
        public override string ToString()
        {
            return Nombre;
        }

        public void Borrar()
        {
            using (MySqlConnection mySql = new MySqlConnection(ConnectionString.GetString()))
            {
                mySql.Open();
                MySqlCommand mySqlCommand = new MySqlCommand("borrarImpuesto", mySql);
                mySqlCommand.CommandType = CommandType.StoredProcedure;
                mySqlCommand.Parameters.AddWithValue("_id", Id);
                mySqlCommand.ExecuteNonQuery();
                mySql.Close();
            }
        }
    }
}
