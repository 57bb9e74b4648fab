using Xamarin.Forms;

namespace SolvoRo.Controls
{
    /// <summary>
    /// Frame drawn as a material card by its platform renderer.
    /// </summary>
    public class MaterialFrame : Frame
    {
    }
}
