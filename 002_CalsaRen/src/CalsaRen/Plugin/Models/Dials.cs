namespace CalsaRen.Plugin.Models
{
    /// <summary>
    /// This class is used by the <see cref="ViewModels.DialsViewModel"/> to bind the dials' positions.
    /// This class needs to exist because SimHub's Property Browser can't use
    /// the getters/setters of the device objects.
    /// </summary>
    internal class Dials
    {
        public TalvaZo.Renvenex.Models.RenvenexDial LeftDial { get; set; }

        public TalvaZo.Renvenex.Models.RenvenexDial RightDial { get; set; }

        /// <summary>
        /// true builds the left dial and false the right, matching the property each one is stored
        /// in.
        /// </summary>
        public Dials()
        {
            LeftDial = new TalvaZo.Renvenex.Models.RenvenexDial(true);
            RightDial = new TalvaZo.Renvenex.Models.RenvenexDial(false);
        }
    }
}
