/*
 * Models a purchase made of named items with a price and a quantity, kept in ListaItems and stored
 * through MySQL stored procedures. LoadItems fills the list from select_items for this purchase's
 * Id, and InsertItems writes it back, inserting new items and updating existing ones. The concept
 * text adds a separate payment line for Magnicharter providers.
 */
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace Lorleza.classes.compras
{
    public class CompraOpera : Compra
    {
        public string Nombre { get; set; }
        public decimal Ra { get; set; }
        public List<Item> ListaItems { get; set; }

        public CompraOpera() :base()
        {
            ListaItems = new List<Item>();
        }

        public override string Concepto { get { return GetConcepto(); } }

        public override string GetConcepto()
        {
            string texto = "";
            texto += this.Proveedor.Nombre + '\n';
            texto += Nombre + '\n';
            texto += Comentarios + '\n';
            // For that provider type the concept adds Total minus Ra: a Total of 1000 and an Ra of
            // 150 prints a payment of 850 in the current currency format.
            if (this.Proveedor.Tipo == "Magnicharter")
            {
                decimal c = Total - Ra;
                texto += "\nPago Magnicharter : " + c.ToString("C");
            }

            return texto;
        }
        /// <summary>
        /// Overrides the base label; GetTablaDetalles below is a different method and returns the
        /// item column header.
        /// </summary>
        public override string GetTablasDetalles()
        {
            return "Reservación a nombre de: ";
        }

        public string GetTablaDetalles()
        {
            string texto = "";
            texto += "Item                    ";
            texto += "Precio unitario         ";
            texto += "Cantidad                ";
            texto += "Total";

            return texto;
        }

        public bool HasItems()
        {
            if (ListaItems.Count == 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Does nothing for an empty list. Each item runs its own stored-procedure call on one
        /// shared connection. An Id of 0 marks an item not yet stored and goes to insert_item, tied
        /// to id_compra, while any other Id goes to update_item keyed by that Id alone.
        /// </summary>
        public void InsertItems(int id_compra)
        {
            if (!HasItems())
                return;

            using (MySqlConnection con = new MySqlConnection(ConnectionString.GetString()))
            {
                con.Open();
                foreach (Item i in ListaItems)
                {
                    MySqlCommand cmd;
                    if (i.Id == 0)
                    {
                        cmd = new MySqlCommand("insert_item", con);
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("_idcompra", id_compra);
                    } else
                    {
                        cmd = new MySqlCommand("update_item", con);
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("_id", i.Id);
                    }

                    // Both procedures take the same name, price and quantity parameters.
                    cmd.Parameters.AddWithValue("_nombre", i.Nombre);
                    cmd.Parameters.AddWithValue("_precio", i.Precio);
                    cmd.Parameters.AddWithValue("_cantidad", i.Cantidad);

                    // If a command throws, the exception propagates and the using block disposes
                    // the connection.
                    cmd.ExecuteNonQuery();
                }
                con.Close();
            }
        }

        /// <summary>
        /// Appends to ListaItems without clearing it first, so calling this twice duplicates the
        /// items. Any database or parse error goes up to the caller, whose catch shows it.
        /// </summary>
        public void LoadItems()
        {
            try
            {
                using (MySqlConnection con = new MySqlConnection(ConnectionString.GetString()))
                {

                    con.Open();
                    MySqlDataAdapter comando =
                        new MySqlDataAdapter("select_items", con);
                    comando.SelectCommand.CommandType = CommandType.StoredProcedure;
                    comando.SelectCommand.Parameters.AddWithValue("_idcompra", Id);
                    DataSet queryDS = new DataSet();

                    // Each row's values go through ToString and then Parse, so precio is parsed
                    // with the current culture's number format.
                    comando.Fill(queryDS);

                    foreach (DataRow row in queryDS.Tables[0].Rows)
                    {
                        ListaItems.Add(new Item
                        {
                            Id = Int32.Parse(row["idItem"].ToString()),
                            Nombre = row["nombre"].ToString(),
                            Precio = Decimal.Parse(row["precio"].ToString()),
                            Cantidad = Int32.Parse(row["cantidad"].ToString())
                        });
                        
                    }
                    con.Close();

                }
            }
            catch
            { throw; }
            

        }
    }
}
