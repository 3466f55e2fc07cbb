// Stand-in for TextMesh Pro (TMPro): the members that the TV station's scripts and its start call.
// Written for this project; not TextMesh Pro's code.
using UnityEngine;
using UnityEngine.Events;

namespace TMPro
{
    public class TextMeshProUGUI : Behaviour
    {
        public string text { get; set; } = "";
        public Color color { get; set; }
    }

    public class TMP_InputField : Behaviour
    {
        public string text { get; set; } = "";
        public UnityEvent<string> onEndEdit { get; } = new UnityEvent<string>();
        public void Select()
        {
        }
    }
}
