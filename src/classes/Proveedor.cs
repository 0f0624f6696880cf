using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;

namespace Lorleza.classes
{
    /// <summary>
    /// Supplier record with its contacts, bank accounts and taxes; the child lists start empty so
    /// the create and update loops can run without null checks.
    /// </summary>
    public class Proveedor
    {
        public int Id { get; set; }
        public String Nombre { get; set; }
        public String Direccion { get; set; }
        public String CodigoPostal { get; set; }
        public String Estado { get; set; }
        public String Ciudad { get; set; }
        public String Rfc { get; set; }
        public String Observaciones { get; set; }
        public string Tipo { get; set; }
        public bool Dolar { get; set; }
        public Decimal Iva { get; set; }
        public List<Impuesto> Impuestos { get; set; }
        public Decimal Ra { get; set; }
        public bool RaIncluido { get; set; }
        public List<Contacto> Contactos { get; set; }
        public List<Banco> Bancos { get; set; }
        public byte[] Contrato { get; set; }
        public string Categoria { get; set; }

        public Proveedor()
        {
            this.Contactos = new List<Contacto>();
            this.Bancos = new List<Banco>();
            this.Impuestos = new List<Impuesto>();
        }

        //metodo que registar un nuevo proveedo,como parametro solicita el id del usuario que realiza la operacion
        public bool CrearProveedor(int send)
        {
            // Any exception here, including the empty-name check, is turned into a message box and
            // a false result instead of reaching the caller.
            try
            {
                using (MySqlConnection conn = new MySqlConnection(ConnectionString.GetString()))
                {
                    //si no hay nombre en el proveedor se retorna un error
                    if (this.Nombre == "") { throw new Exception(); }
                    // The connection is opened only after the name check, so a rejected record
                    // never touches the database.
                    conn.Open();
                    //se intancia el procedimiento para crar un nuevo proveedor
                    MySqlCommand cmd = new MySqlCommand("nuevoProveedor", conn);
                    //se establece que el procedimiento es de tipo store procedure
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("_nombre", this.Nombre);
                    cmd.Parameters.AddWithValue("_rfc", this.Rfc);
                    cmd.Parameters.AddWithValue("_domicilio", this.Direccion);
                    cmd.Parameters.AddWithValue("_cp", this.CodigoPostal);
                    cmd.Parameters.AddWithValue("_estado", this.Estado);
                    cmd.Parameters.AddWithValue("_ciudad", this.Ciudad);
                    cmd.Parameters.AddWithValue("_observaciones", this.Observaciones);
                    cmd.Parameters.AddWithValue("_tipo", this.Tipo);
                    cmd.Parameters.AddWithValue("_dolar", this.Dolar);
                    cmd.Parameters.AddWithValue("_categoria", this.Categoria);
                    cmd.Parameters.AddWithValue("_send", send);
                    //execulta el procedimiento
                    cmd.ExecuteNonQuery();

                    //se obtiene el ultimo proveedor registrado
                    MySqlDataAdapter dtd = new MySqlDataAdapter("obtUltimoProveedor", conn);
                    dtd.SelectCommand.CommandType = CommandType.StoredProcedure;
                    DataSet ds = new DataSet();
                    dtd.Fill(ds);
                    //se recupera el id del ultimo proveedor registedado
                    this.Id = int.Parse(ds.Tables[0].Rows[0]["idproveedor"].ToString());
                    // Each child insert below opens its own connection, so contacts, banks and
                    // taxes are not in one transaction with the supplier; a failure partway gives
                    // the supplier low (catch below), so a retry leaves no duplicate in the lists.
                    conn.Close();
                }

                //se registra cada contacto 
                Contactos.ForEach(RegistrarContacto);
                //se registra cada banco
                Bancos.ForEach(RegistrarBanco);
                //se registra cada impuesto
                Impuestos.ForEach(RegistrarImpuesto);

                //si el proveedor cuenta con un contrato se registra
                if (Contrato != null)
                {
                    // A contract failure is caught inside the contract method, so the success
                    // message still follows.
                    RegistrarContrato(Contrato);
                }

                MessageBox.Show("Proveedor registrado con exito");
                return true;
            }
            catch (Exception)
            {
                if (this.Id != 0) { try { funciones.BorrarDatos.Proveedor(this.Id, send, this.Nombre); } catch { } }
                MessageBox.Show("Error al registrar el proveedor, por favor revise los datos");
                return false;
            }
        }

        //metodo que actualiza un proveedor proveedo,como parametro solicita el id del usuario que realiza la operacion
        public void ActualizarProveedor(int send)
        {
            // Unlike creation, nothing here catches exceptions; an empty name or a database error
            // goes up to the caller.
            using (MySqlConnection conn = new MySqlConnection(ConnectionString.GetString()))
            {
                //si no hay nombre en el proveedor se retorna un error
                if (this.Nombre == "") { throw new Exception(); }
                conn.Open();
                //se intancia el procedimiento para actualizar el proveedor
                MySqlCommand cmd = new MySqlCommand("actualizarProveedor", conn);
                //se establece que el procedimiento es de tipo store procedure
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("_idp", this.Id);
                cmd.Parameters.AddWithValue("_nombre", this.Nombre);
                cmd.Parameters.AddWithValue("_rfc", this.Rfc);
                cmd.Parameters.AddWithValue("_domicilio", this.Direccion);
                cmd.Parameters.AddWithValue("_cp", this.CodigoPostal);
                cmd.Parameters.AddWithValue("_estado", this.Estado);
                cmd.Parameters.AddWithValue("_ciudad", this.Ciudad);
                cmd.Parameters.AddWithValue("_observaciones", this.Observaciones);
                cmd.Parameters.AddWithValue("_tipo", this.Tipo);
                cmd.Parameters.AddWithValue("_dolar", this.Dolar);
                cmd.Parameters.AddWithValue("_categoria", this.Categoria);
                cmd.Parameters.AddWithValue("_send", send);
                //execulta el procedimiento
                cmd.ExecuteNonQuery();
                conn.Close();
            }

            //se actualiza cada banco, contacto e impuesto
            ActualizarBancos();
            // Rows with id 0 are inserted and the rest updated; items removed from the lists are
            // never deleted from the database here.
            ActualizarContactos();
            ActualizarImpuestos();
            //si se cargo un contrato se registra, como al crear el proveedor
            if (Contrato != null)
            {
                RegistrarContrato(Contrato);
            }
            MessageBox.Show("Proveedor actualizado con exito");
        }

        //metodo que actualiza cada banco asignado
        private void ActualizarBancos()
        {
            // Id 0 marks an account not yet saved, which is the default for a new object.
            foreach (Banco banco in Bancos)
            {
                //si el banco no tiene id significa que es de tipo nuevo
                if (banco.Id == 0)
                {
                    RegistrarBanco(banco);
                }
                else
                {
                    // One connection per existing account, opened and closed for each row.
                    using (MySqlConnection conn = new MySqlConnection(ConnectionString.GetString()))
                    {
                        conn.Open();
                        //instancia del procedimiento para actualizar un banco
                        MySqlCommand cmd = new MySqlCommand("actualizarBanco", conn);
                        //se indica que el procedimiento es de tipo SP
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("_idbanco", banco.Id);
                        cmd.Parameters.AddWithValue("_razon_social", banco.RazonSocial);
                        cmd.Parameters.AddWithValue("_banco", banco.Nombre);
                        cmd.Parameters.AddWithValue("_cuenta", banco.Cuenta);
                        cmd.Parameters.AddWithValue("_clabe", banco.Clabe);
                        //se execulta
                        cmd.ExecuteNonQuery();
                        conn.Close();
                    }
                }
            }
        }

        //metodo que actualiza cada contacto asignado
        private void ActualizarContactos()
        {
            // Id 0 marks a contact not yet saved; the others are updated by id.
            foreach (Contacto nuevoContacto in Contactos)
            {
                //si el contacto no tiene id significa que es de tipo nuevo
                if (nuevoContacto.Id == 0)
                {
                    RegistrarContacto(nuevoContacto);
                }
                else
                {
                    using (MySqlConnection conn = new MySqlConnection(ConnectionString.GetString()))
                    {
                        conn.Open();
                        //instancia del procedimiento para actualizar un contacto
                        MySqlCommand cmd = new MySqlCommand("actualizarContacto", conn);
                        //se indica que el procedimiento es de tipo SP
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("_idcontacto", nuevoContacto.Id);
                        cmd.Parameters.AddWithValue("_nombre", nuevoContacto.Nombre);
                        cmd.Parameters.AddWithValue("_puesto", nuevoContacto.Puesto);
                        cmd.Parameters.AddWithValue("_correo", nuevoContacto.Correo);
                        cmd.Parameters.AddWithValue("_telefono_fijo", nuevoContacto.Telefono1);
                        cmd.Parameters.AddWithValue("_telefono_movil", nuevoContacto.Telefono2);
                        //se execulta
                        cmd.ExecuteNonQuery();

                        conn.Close();
                    }
                }
            }
        }

        //metodo que actualiza cada impuesto asignado
        private void ActualizarImpuestos()
        {
            // Id 0 marks a tax not yet saved; the others are updated by id.
            foreach (Impuesto nuevoImpuesto in Impuestos)
            {
                //si el impuesto no tiene id significa que es de tipo nuevo
                if (nuevoImpuesto.Id == 0)
                {
                    RegistrarImpuesto(nuevoImpuesto);
                }
                else
                {
                    using (MySqlConnection conn = new MySqlConnection(ConnectionString.GetString()))
                    {
                        conn.Open();
                        //instancia del procedimiento para actualizar un impuesto
                        MySqlCommand cmd = new MySqlCommand("actualizarImpuesto", conn);
                        //se indica que el procedimiento es de tipo SP
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("_idimpuesto", nuevoImpuesto.Id);
                        cmd.Parameters.AddWithValue("_impuesto", nuevoImpuesto.Nombre);
                        cmd.Parameters.AddWithValue("_porcentaje", nuevoImpuesto.Porcentaje);
                        cmd.Parameters.AddWithValue("_incluido", nuevoImpuesto.Agregar);
                        //se execulta
                        cmd.ExecuteNonQuery();

                        conn.Close();
                    }
                }
            }
        }

        //metodo que registra contactos que son pasados por parametro
        private void RegistrarContacto(Contacto contacto)
        {
            using (MySqlConnection conn = new MySqlConnection(ConnectionString.GetString()))
            {
                conn.Open();
                //instancia del procedimiento para insertar un nuevo contacto
                MySqlCommand cmd = new MySqlCommand("nuevoContacto", conn);
                //se indica que el procedimiento es de tipo SP
                cmd.CommandType = CommandType.StoredProcedure;
                
                cmd.Parameters.AddWithValue("_nombre", contacto.Nombre);
                cmd.Parameters.AddWithValue("_puesto", contacto.Puesto);
                cmd.Parameters.AddWithValue("_correo", contacto.Correo);
                cmd.Parameters.AddWithValue("_tel1", contacto.Telefono1);
                cmd.Parameters.AddWithValue("_tel2", contacto.Telefono2);
                //id del proveedor asiganado al nuevo contacto
                cmd.Parameters.AddWithValue("_idp", this.Id);

                //se execulta
                cmd.ExecuteNonQuery();
                conn.Close();
            }
        }

        //metodo que registra bancos que son pasados por parametro
        private void RegistrarBanco(Banco banco)
        {
            using (MySqlConnection conn = new MySqlConnection(ConnectionString.GetString()))
            {
                conn.Open();
                //instancia del procedimiento para insertar un nuevo banco
                MySqlCommand cmd = new MySqlCommand("nuevoBanco", conn);
                //se indica que el procedimiento es de tipo SP
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("_razon_social", banco.RazonSocial);
                cmd.Parameters.AddWithValue("_banco", banco.Nombre);
                cmd.Parameters.AddWithValue("_cuenta", banco.Cuenta);
                cmd.Parameters.AddWithValue("_clabe", banco.Clabe);
                //id del proveedor relacionado al banco
                cmd.Parameters.AddWithValue("_idp", this.Id);

                //se execulta
                cmd.ExecuteNonQuery();
                conn.Close();
            }
        }

        //metodo que registra impuestos que son pasados por parametro
        private void RegistrarImpuesto(Impuesto impuesto)
        {
            using (MySqlConnection conn = new MySqlConnection(ConnectionString.GetString()))
            {
                conn.Open();
                //instancia del procedimiento para insertar un nuevo impuesto
                MySqlCommand cmd = new MySqlCommand("nuevoImpuesto", conn);
                //se indica que el procedimiento es de tipo SP
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("_impuesto", impuesto.Nombre);
                cmd.Parameters.AddWithValue("_porcentaje", impuesto.Porcentaje);
                cmd.Parameters.AddWithValue("_incluido", impuesto.Agregar);
                //id del proveedor relacionado al impuesto
                cmd.Parameters.AddWithValue("_idproveedor", this.Id);

                //se execulta
                cmd.ExecuteNonQuery();
                conn.Close();
            }
        }

        //metodo que registra contratos que son pasados por parametro
        private void RegistrarContrato(byte[] contrato)
        {
            try
            {
                using (MySqlConnection conn = new MySqlConnection(ConnectionString.GetString()))
                {

                    conn.Open();

                    //instancia del procedimiento para insertar un nuevo contrato
                    // Plain parameterized insert rather than a stored procedure; the file bytes go
                    // in as a binary parameter.
                    using (MySqlCommand cmd = new MySqlCommand("INSERT INTO contratos(contrato,idproveedor) VALUES(@contrato,@idproveedor)", conn))
                    {
                        cmd.Parameters.AddWithValue("@contrato", contrato);
                        cmd.Parameters.AddWithValue("@idproveedor", Id);
                        cmd.ExecuteNonQuery();
                    }
                    conn.Close();
                }
            }
            catch (Exception)
            {
                // The error is shown here and not rethrown, so callers cannot tell the contract
                // was not saved.
                MessageBox.Show("No se pudo agregar el archivo");
            }
        }
        /// <summary>
        /// The name is what lists and combo boxes show for a supplier.
        /// </summary>
        public override string ToString()
        {
            return this.Nombre;
        }
    }
}
