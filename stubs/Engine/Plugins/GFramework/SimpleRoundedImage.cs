// Stands in for GFramework's SimpleRoundedImage (an Image with rounded corners): a plain Image here.
using UnityEngine.UI;

namespace GFramework
{
    public class SimpleRoundedImage : Image { }
}
