// A stand-in for TextMeshPro, not the real library: text, input and dropdown components that hold
// their values.
using UnityEngine;

namespace TMPro;

public class TMP_Text : MonoBehaviour
{
    public string text = "";
    public Color color = Color.white;
}

public class TextMeshProUGUI : TMP_Text { }

public class TMP_InputField : MonoBehaviour
{
    public string text = "";
}

public class TMP_Dropdown : MonoBehaviour
{
    public int value;
}
