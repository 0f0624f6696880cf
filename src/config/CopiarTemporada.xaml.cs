/*
 * Dialog that asks for a start and an end date. Each picker blacks out the dates on the wrong side
 * of the other, so the range can't be inverted. Copiar closes with DialogResult true once both
 * dates are set, and the caller then reads the pair through ObtenerFechas.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Lorleza.config
{
    /// <summary>
    /// Lógica de interacción para CopiarTemporada.xaml
    /// </summary>
    public partial class CopiarTemporada : Window
    {
        private DateTime inicio;
        private DateTime final;

        private List<DateTime> lista = new List<DateTime>();

        public CopiarTemporada()
        {
            InitializeComponent();
        }

        private void btnCopiar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Casting an unset (null) SelectedDate throws, which the catch turns into a prompt
                // while the dialog stays open.
                inicio = (DateTime)dpInicio.SelectedDate;
                final = (DateTime)dpFinal.SelectedDate;
                DialogResult = true;
            }
            catch
            {
                MessageBox.Show("Selecciona una fecha de inicio y final");
            }
        }

        /// <summary>
        /// Returns [inicio, final]; the same list instance is cleared and refilled on each call.
        /// </summary>
        public List<DateTime> ObtenerFechas()
        {
            lista.Clear();
            lista.Add(inicio);
            lista.Add(final);
            return lista;
        }

        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void dpInicio_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            dpFinal.BlackoutDates.Clear();
            if (dpInicio.SelectedDate == null) return;
            // For example, a start on the 10th blocks every end date up to the 9th, so the end may
            // equal the start.
            dpFinal.BlackoutDates.Add(new CalendarDateRange(DateTime.MinValue,((DateTime)dpInicio.SelectedDate).AddDays(-1)));

        }

        private void dpFinal_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            dpInicio.BlackoutDates.Clear();
            if (dpFinal.SelectedDate == null) return;
            dpInicio.BlackoutDates.Add(new CalendarDateRange(((DateTime)dpFinal.SelectedDate).AddDays(+1), DateTime.MaxValue));
        }
    }
}
