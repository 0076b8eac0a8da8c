// A plain stand-in for TextMeshPro, not TextMeshPro: it keeps the text and draws nothing.
namespace TMPro
{
    public class TMP_Text : UnityEngine.Component
    {
        public string text;
    }
}
