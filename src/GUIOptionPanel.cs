/*
 * Shows a two-page options window, first a nickname page and then graphics settings, and stores
 * the values in PlayerPrefs. GameMaster is looked up lazily from Update, and OnGUI draws nothing
 * until that has happened. Toolbar indices are kept in the two _Value fields; ApplyValues turns
 * them into QualitySettings values whenever one changes, when leaving the page, or when pressing
 * Done, which also loads MenuGame.
 */
using UnityEngine;

public class GUIOptionPanel : MonoBehaviour 
{
	private GameMaster 					m_GM;						// Ref to the GameMaster
	
	// Visibility
	public bool m_bShow;								// Is the player seeing the main panel
	/// <summary>
	/// Set by FirstInit once m_GM is assigned. OnGUI checks it so the nickname page never reads a
	/// null GameMaster.
	/// </summary>
	private bool m_bfirst_init;
	public GUISkin m_skin;
		
	// Zoom and position
    private Rect m_window = new Rect();
	
	// Options
	private string[] m_GraphicsQuality = { "Fastest", "Simple", "Good", "Fanstastic" };
	/// <summary>
	/// The array positions are the stored values: index 0, 1 and 2 map in ApplyValues to shadow
	/// distances 0, 60 and 80.
	/// </summary>
	private string[] m_Shadows = { "No Shadows", "Average", "  Far  " };

	private int m_GraphicsQuality_Value;
	private int m_Shadows_Value;
	
    private GUIOptionPanelPage m_current_page;
	
    public void SetVisible(bool yesno_in)
    { m_bShow = yesno_in; }
    
    public bool IsVisible()
    { return m_bShow; }	
	
	
	public void SetCurrentPage(GUIOptionPanelPage currpage_in)
	{
		m_current_page = currpage_in;
	}
	
	// Use this for initialization
	void Start () 
	{
		// Options
		m_GraphicsQuality_Value = PlayerPrefs.GetInt("quality", 2);
		m_Shadows_Value = PlayerPrefs.GetInt("shadows", 1);
	}

	void FirstInit()
	{
		m_GM = transform.Find("/Game").GetComponent<GameMaster>();
		
		m_bfirst_init = true;
	}
				
	// Update is called once per frame
	void Update () 
	{
		if( !m_bfirst_init )
			FirstInit();
	}

    void OnGUI()
    {
		if( !m_bShow || !m_bfirst_init)
			return;

        if ( m_skin)
            GUI.skin = m_skin;
		
		
		GUI.depth = 0;
		 
		if(m_current_page == GUIOptionPanelPage.e_NickName)
		{
			// The window gets a fresh rect every frame, leaving a 100 px margin on each side, so
			// the returned m_window never affects its placement.
			m_window = GUILayout.Window(1122, new Rect(100,100,Screen.width-200,Screen.height-200),
			 OnGUINickName, "Enter your details:");
		}
		else if (m_current_page == GUIOptionPanelPage.e_MainOption)
		{
			m_window = GUILayout.Window(1122, new Rect(100,100,Screen.width-200,Screen.height-200),
			 OnGUIMainOption, "Options:");
		}
    }

    void OnGUINickName(int windowID)
    {
		GUI.BeginGroup (new Rect (0, 0, Screen.width - 200, Screen.height - 150));
				
		int i = 50;
		GUI.Label(new Rect(10, i, 100, 20), "Your NickName:");
		string old_name;
		old_name = m_GM.m_MyName;
		// Nicknames are capped at 15 characters, and the value is written to PlayerPrefs on every
		// edit rather than on leaving the page.
		m_GM.m_MyName = GUI.TextField(new Rect(120, i, 150, 20), m_GM.m_MyName, 15);
		if( old_name != m_GM.m_MyName )
			PlayerPrefs.SetString( "nickname", m_GM.m_MyName);
		
		
		
		
		GUILayout.FlexibleSpace();
		GUILayout.FlexibleSpace();
		GUILayout.FlexibleSpace();
		GUILayout.FlexibleSpace();
    		
		
		// The ">>" button switches to the options page; the nickname needs no separate save
		// because it is already stored.
		if (GUILayout.Button (">>"))
			m_current_page = GUIOptionPanelPage.e_MainOption;

		GUILayout.FlexibleSpace();


		GUI.EndGroup ();
     }
	
    void OnGUIMainOption(int windowID)
    {
		GUI.BeginGroup (new Rect (0, 0, Screen.width - 200, Screen.height - 150));
		
		int old_val;
		
		
		GUILayout.FlexibleSpace();
		GUILayout.Label ("Graphics Quality:");
		old_val = m_GraphicsQuality_Value;
		// Toolbar returns the clicked index. Comparing it with old_val means saving and applying
		// happen only on an actual change.
		m_GraphicsQuality_Value = GUILayout.Toolbar (m_GraphicsQuality_Value, m_GraphicsQuality);
		if( old_val != m_GraphicsQuality_Value)
        {
            PlayerPrefs.SetInt("quality", m_GraphicsQuality_Value);
            ApplyValues();
        }
		
		GUILayout.FlexibleSpace();
		
		GUILayout.Label ("Shadows Distance:");
		old_val = m_Shadows_Value;
		m_Shadows_Value = GUILayout.Toolbar (m_Shadows_Value, m_Shadows);
		if( old_val != m_Shadows_Value)
        {
            PlayerPrefs.SetInt("shadows", m_Shadows_Value);
            ApplyValues();
        }
		GUILayout.FlexibleSpace();
		
		
		
 		GUILayout.FlexibleSpace();
 		GUILayout.FlexibleSpace();
 		GUILayout.FlexibleSpace();

		GUILayout.BeginHorizontal();
		
		if (GUILayout.Button ("<<"))
		{
			m_current_page = GUIOptionPanelPage.e_NickName;
			ApplyValues();
		}
		
		if( GUILayout.Button ("Done") )
		{
			ApplyValues();
			// Settings are applied before the scene change, so the chosen quality carries into
			// MenuGame.
			Application.LoadLevel ("MenuGame");
		}

		GUILayout.EndHorizontal();

		
		GUILayout.FlexibleSpace();

		GUI.EndGroup ();
    }
    



    /// <summary>
    /// Maps the stored indices onto QualitySettings. An index outside the handled cases leaves that
    /// setting unchanged; for example, quality 3 with shadows 2 gives Fantastic and a shadow
    /// distance of 80.
    /// </summary>
    private void ApplyValues()
    {
        switch (m_GraphicsQuality_Value)
        {
            case 0:
                QualitySettings.currentLevel = QualityLevel.Fastest;
                break;
            case 1:
                QualitySettings.currentLevel = QualityLevel.Simple;
                break;
            case 2:
                QualitySettings.currentLevel = QualityLevel.Good;
                break;
            case 3:
                QualitySettings.currentLevel = QualityLevel.Fantastic;
                break;
        }
        switch (m_Shadows_Value)
        {
            case 0:
                QualitySettings.shadowDistance = 0;
                break;
            case 1:
                QualitySettings.shadowDistance = 60;
                break;
            case 2:
                QualitySettings.shadowDistance = 80;
                break;
        }
    }

}

public enum GUIOptionPanelPage
{
	e_NickName,
	e_MainOption
}
