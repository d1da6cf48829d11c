/*
 * Pairs an icon index with a file name; FormularioFacade.LoadMapIcons returns a list of these.
 */
namespace Miratix.Kernel.BPM
{
    public class MapIcon
    {
        public int IconIndex { get; set; }

        public string FileName { get; set; }
    }
}
