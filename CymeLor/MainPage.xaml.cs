/*
 * Lets a user scan a machine's QR label, choose one of three service types, enter a name and phone
 * number, and submit a service request to a Firebase Realtime Database. The scan handler and the
 * three service buttons fill two fields, ScannedQR and SelectedService, which SendRequest checks
 * before it builds and writes a Servicio record. The name and phone number are saved in
 * Preferences as they are typed, and reloaded when the page is built.
 */
using Firebase.Database;
using Firebase.Database.Query;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using XamarinFirebase.Model;
using ZXing;
using ZXing.Mobile;

namespace CymeLor
{
    public partial class MainPage : ContentPage
    {

        /// <summary>
        /// An empty string means nothing has been scanned yet, and SendRequest will not submit in
        /// that case.
        /// </summary>
        string ScannedQR = "";
        /// <summary>
        /// -1 means no service has been chosen; the chosen index is sent as its digit string in
        /// Servicios.
        /// </summary>
        int SelectedService = -1; // 0 => Correctivo, 1=> Configuración, 2=> Toner

        /// <summary>
        /// SecondaryRed fills the selected service button, and MainRed is the text colour of the
        /// unselected ones.
        /// </summary>
        Color MainRed = Color.FromRgb(113, 30, 28);
        Color SecondaryRed = Color.FromRgb(171, 44, 41);

        public MainPage()
        {
            // The flags "FirstName" and "FirstNumber" become "1" only after a value has been
            // saved, so on first launch the entries keep their XAML defaults.
            InitializeComponent();

            // Get Saved Name and Phone Number
            if(int.Parse(Preferences.Get("FirstName", "0")) == 1)
                boxName.Text = Preferences.Get("Nombre", "Ingrese su nombre");

            if (int.Parse(Preferences.Get("FirstNumber", "0")) == 1)
                PhoneNumber.Text = Preferences.Get("Telefono", "Ingrese Telefono Con Lada");
        }

        private async void ScanQrTag(object sender, EventArgs e)
        {
            try
            {
                var scanner = new MobileBarcodeScanner();
                scanner.TopText = "Centrar codigo en la linea roja";
                scanner.BottomText = "Tras Escanear Llene sus datos y realice la solicitud del servicio";

                // A null result leaves any earlier scan in place.
                var result = await scanner.Scan();

                if (result != null) {
                    ScannedQR = result.ToString();
                    txtResultado.Text = result.ToString();
                }
            }
            catch(Exception err)
            {
                await DisplayAlert("Error", err.ToString(), "Aceptar");
            }
        }

        private void NombreCambio(object sender, TextChangedEventArgs e)
        {
            Preferences.Set("Nombre", boxName.Text);
            Preferences.Set("FirstName", "1");
        }

        private void NewPhoneNumber(object sender, TextChangedEventArgs e)
        {
            // Only exactly 10 characters are saved, so an 11-character edit keeps the last stored
            // 10-digit number.
            if (PhoneNumber.Text.Length == 10)
            {
                Preferences.Set("Telefono", PhoneNumber.Text);
                Preferences.Set("FirstNumber", "1");
            }
        }

        private async void SendRequest(object sender, EventArgs e)
        {

            // The database URL comes from the environment variable, with a fixed URL as the
            // fallback.
            FirebaseClient client = new FirebaseClient(Environment.GetEnvironmentVariable("CYMELOR_DATABASE_URL") ?? "https://tickets-database.example/");

            // Read once here, so the date in the node path is the date at the time of the tap.
            DateTime horaLocal = DateTime.Now;

            if (SelectedService == -1)
                await DisplayAlert("Alerta", "Seleccione un tipo de servicio", "Aceptar");

            if(ScannedQR == "")
                await DisplayAlert("Alerta", "Capture la etiqueta con el QR de la máquina", "Aceptar");

            // Both alerts can appear on one tap, and nothing is written until both values are set.
            if (SelectedService != -1 && ScannedQR != "")
            {

                var nuevoServicio = new Servicio()
                {
                    Fecha = DateTime.Now.ToString("dd/MM/yyyy, HH:mm"),
                    QRname = ScannedQR,
                    Servicios = SelectedService.ToString(),
                    Nombre = boxName.Text ?? "",
                    Comentarios = Comments.Text ?? "",
                    Telefono = PhoneNumber.Text ?? "",
                    Estado = "Sin Atender"
                };

                try
                {
                    // PutAsync replaces the node at Servicios/dd_MM_yyyy/QR, so two requests for
                    // one machine on the same day leave only the later one.
                    await client.Child("Servicios").Child(horaLocal.ToString("dd_MM_yyyy")).Child(ScannedQR).PutAsync(nuevoServicio);

                    await DisplayAlert("Aviso", "Se ha agendado un Servicio de mantenimiento", "Aceptar");
                }
                catch(Exception err)
                {
                    await DisplayAlert("Error", err.ToString(), "Aceptar");
                }
            }
        }

        private void ServicioCorrectivo(object sender, EventArgs e)
        {
            // Each of the three service handlers stores its index and highlights only its own
            // button, resetting the other two.
            SelectedService = 0;
            // Visual
            CorrectiveButton.BackgroundColor = SecondaryRed;
            CorrectiveButton.TextColor = Color.White;
            ConfigureButton.BackgroundColor = Color.White;
            ConfigureButton.TextColor = MainRed;
            TonerButton.BackgroundColor = Color.White;
            TonerButton.TextColor = MainRed;
        }
        private void ServicioConfiguracion(object sender, EventArgs e)
        {
            SelectedService = 1;
            // Visual
            ConfigureButton.BackgroundColor = SecondaryRed;
            ConfigureButton.TextColor = Color.White;
            TonerButton.BackgroundColor = Color.White;
            TonerButton.TextColor = MainRed;
            CorrectiveButton.BackgroundColor = Color.White;
            CorrectiveButton.TextColor = MainRed;
        }
        private void ServicioToner(object sender, EventArgs e)
        {
            SelectedService = 2;
            // Visual
            TonerButton.BackgroundColor = SecondaryRed;
            TonerButton.TextColor = Color.White;
            CorrectiveButton.BackgroundColor = Color.White;
            CorrectiveButton.TextColor = MainRed;
            ConfigureButton.BackgroundColor = Color.White;
            ConfigureButton.TextColor = MainRed;
        }

    }

}
