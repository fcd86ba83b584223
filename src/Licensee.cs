namespace Dorvoza
{
    /// <summary>
    /// Whom a licence is issued to.
    /// </summary>
    public class Licensee
    {
        public string Name { get; set; }
        public string Organization { get; set; }

        public Licensee()
        {
            Name = "";
            Organization = "";
        }
    }
}
