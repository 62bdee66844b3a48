/*
 * Holds a service request as string properties with no logic; the tests read back stored records
 * with exactly these keys.
 */
namespace XamarinFirebase.Model
{
    public class Servicio
    {
        public string Fecha { get; set; }
        public string QRname { get; set; }
        public string Servicios { get; set; }
        public string Nombre { get; set; }
        public string Comentarios { get; set; }
        public string Telefono { get; set; }
        public string Estado { get; set; }
    }
}
