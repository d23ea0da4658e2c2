/*
 * A screen element set in the scene: a rect, a texture and a text. While visible it is drawn,
 * and a click on it sends GUIButtonMouseClick(gameObject) upwards to the handler of its parent.
 */
using UnityEngine;

public class guitexture : MonoBehaviour
{
    public Rect m_rect;
    public Texture2D m_texture;
    public string m_text = "";
    public bool m_bvisible = true;

    public void SetTexture(Texture2D texture_in)
    { m_texture = texture_in; }

    public void SetText(string text_in)
    { m_text = text_in; }

    public void SetVisible(bool yesno_in)
    { m_bvisible = yesno_in; }

    void OnGUI()
    {
        if (!m_bvisible)
            return;
        if (m_texture != null)
            GUI.DrawTexture(m_rect, m_texture);
        if (GUI.Button(m_rect, m_text))
            SendMessageUpwards("GUIButtonMouseClick", gameObject);
    }
}
