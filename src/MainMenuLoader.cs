/*
 * Shows streaming progress on the main menu, then waits for Space. Start creates the Game object
 * from the prefab if none exists at the root. Each Update sums stream progress over all levels.
 * Until the total reaches 100%, it sends the BGLOADING component a texture for the current band
 * and a percent string; after that, Space sets the GameMaster to offline-race mode and loads
 * MenuGame.
 */
using UnityEngine;

public class MainMenuLoader : MonoBehaviour
{
    private float m_loadpercent = 0;

    public Texture2D[] m_loading_textures;

    private bool m_done = false;
    public Transform m_press_start;
    public Transform m_prefabGame;


    void Start()
    {
        // The prefab is instantiated only when no root object named Game exists, so a second copy
        // is not made while one is present.
        if (!GameObject.Find("/Game"))
        {
            Object go = Instantiate(m_prefabGame, Vector3.zero, Quaternion.identity);
            go.name = "Game";
        }
          
    }

    void Update()
    {
        m_loadpercent = 0;
        for (int i = 0; i < Application.levelCount; i++)
        {
            m_loadpercent += Application.GetStreamProgressForLevel(i);
        }

        if (!m_done)
        {

            int progress = (int)((m_loadpercent * 100.0f) / Application.levelCount);

            // Each 10% band selects the next texture, capped at the last one. With ten textures,
            // 100% gives band 10, which is clamped to index 9.
            int loading_id = progress / 10;
            if (loading_id >= m_loading_textures.Length)
            {
                loading_id = m_loading_textures.Length - 1;
            }

            Component guiLoading = transform.Find("/BGLOADING").GetComponent("guitexture");

            if (guiLoading)
            {
                string percent_text = progress.ToString() + "%";

                if (guiLoading)
                {
                    guiLoading.SendMessage("SetTexture", m_loading_textures[loading_id]);
                    guiLoading.SendMessage("SetText", percent_text);
                }
            }

            if (progress == 100)
            {
                m_done = true;
                m_press_start.active = true;
            }
        }
        else
        {
            // check user input start option
            if (Input.GetKeyDown(KeyCode.Space))
            {
                GameMaster gm = GameObject.Find("/Game").GetComponent<GameMaster>();
                gm.m_startlevel_mode = GameMaster.StartLevelMode.e_OfflineRace;
                Application.LoadLevel("MenuGame");
            }
            

        }
    }
}
