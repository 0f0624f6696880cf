/*
 * A modal dialog for changing the dates and weekdays of a Temporada. The constructor copies the
 * given object's dates into two date pickers and its day flags into seven checkboxes. Guardar
 * closes with DialogResult true only when both dates are chosen, and the caller then reads
 * ObtenerTemporadaEditada. That method returns a new object that takes the dates and days from the
 * form and the rates, room type and Id unchanged from the object passed in.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Lorleza.config
{
    /// <summary>
    /// Lógica de interacción para EditarTarifa.xaml
    /// </summary>
    public partial class EditarTarifa : Window
    {
        /// <summary>
        /// The constructor replaces this empty instance with its argument, which then supplies
        /// every field the form does not edit.
        /// </summary>
        private classes.Temporada tempEditar = new classes.Temporada();
        public EditarTarifa(classes.Temporada tempEditar)
        {
            InitializeComponent();
            this.tempEditar = tempEditar;
            dpInicio.SelectedDate = tempEditar.FechaInicio;
            dpFinal.SelectedDate = tempEditar.FechaFinal;
            cbLunes.IsChecked = tempEditar.Lunes;
            cbMartes.IsChecked = tempEditar.Martes;
            cbMiercoles.IsChecked = tempEditar.Miercoles;
            cbJueves.IsChecked = tempEditar.Jueves;
            cbViernes.IsChecked = tempEditar.Viernes;
            cbSabado.IsChecked = tempEditar.Sabado;
            cbDomingo.IsChecked = tempEditar.Domingo;
        }

        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void btnGuardar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Both dates must be set here because ObtenerTemporadaEditada casts them to
                // DateTime. Throwing into the local catch shows the message and leaves the dialog
                // open.
                if(dpInicio.SelectedDate == null || dpFinal.SelectedDate == null)
                {
                    throw new Exception();
                }
                this.DialogResult = true;
            }
            catch
            {
                MessageBox.Show("Selecciona una fecha de inicio y final");
            }
        }

        /// <summary>
        /// Call this only after the dialog closed with DialogResult true. It builds a new Temporada
        /// instead of changing tempEditar, and each nullable IsChecked is cast to bool, so every
        /// box must hold true or false.
        /// </summary>
        public classes.Temporada ObtenerTemporadaEditada()
        {
            classes.Temporada temporada = new classes.Temporada 
            {
                AdultoAdicional = tempEditar.AdultoAdicional,
                Id = tempEditar.Id,
                JuniorAdicional = tempEditar.JuniorAdicional,
                MenorAdicional = tempEditar.MenorAdicional,
                Tarifa = tempEditar.Tarifa,
                TipoHabitacion = tempEditar.TipoHabitacion,
                FechaInicio = (DateTime)dpInicio.SelectedDate,
                FechaFinal = (DateTime)dpFinal.SelectedDate,
                Lunes = (bool)cbLunes.IsChecked,
                Martes = (bool)cbMartes.IsChecked,
                Miercoles = (bool)cbMiercoles.IsChecked,
                Jueves = (bool)cbJueves.IsChecked,
                Viernes = (bool)cbViernes.IsChecked,
                Sabado = (bool)cbSabado.IsChecked,
                Domingo = (bool)cbDomingo.IsChecked
            };
            return temporada;
        }
    }
}
