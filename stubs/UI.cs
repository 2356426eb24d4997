// Stand-in for the Unity engine, not Unity itself: the UI member that src/ calls.
namespace UnityEngine.UI;

public class Slider : MonoBehaviour
{
    public float value;
}
