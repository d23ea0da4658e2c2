/*
 * Draws a dial gauge on each GUI pass: Value is clamped to 0–100 and mapped linearly to an angle
 * between AngleMini and AngleMaxi. The GUI is then rotated about the pivot and the needle is drawn
 * inside a group set near the bottom-right screen corner.
 */
using UnityEngine;

[System.Serializable]
public class compteur : MonoBehaviour {
	public Texture2D	BGImage;					// Image de fond
	public Texture2D	AiguilleImage; 				// Image de l'aiguille
	
	public int 			GUIBorderX = 10;			// Bordure X avant float du compteur
	public int			GUIBorderY = 10;			// Bordure Y en haut à droite
	
	public float		GUIButtonSize = 64;			// Taille du compteur  = floatur de l'image de fond
	
	public float 		Value;						// Valeur entre 0 et 100
	public float		AngleMini 		= -125.193f;	// Angle au zero
	public float		AngleMaxi 		= 123.94f;	// Angle à 100%
	
	public int			AiguillePosX	= 32;		// Position de l'aiguille
	public int			AiguillePosY	= 32;		// "
	
	public int			PivotAiguillePosX = 32;		// Pivot de la rotation de l'aiguille sur elle même
	public int			PivotAiguillePosY = 32;		// "
	
	/// <summary>
	/// Example: Value 50 gives -125.193 + 249.133 × 0.5 ≈ -0.63 degrees, nearly upright, while
	/// Value 150 is clamped to 100 and gives 123.94.
	/// </summary>
	public void OnGUI () {
		// Limitation de la valeur à rentrer pour qu’elle ne puisse pas dépasser 0-100%
		float GaugeValue = Mathf.Clamp(Value, 0, 100);
		
		// Position de l'image de fond du compteur (Haut droite)
		float GaugeX = Screen.width-BGImage.width-GUIBorderX;
		// The offsets are taken from the right and bottom edges using the background texture's own
		// size, while the group is sized by GUIButtonSize.
		float GaugeY = Screen.height-BGImage.height-GUIBorderY;
		
		// Création d'un groupe pour le fond et l'aiguille. 
		// l'aiguille doit être contenu dans le groupe du fond pour bien tourner par rapport au fond
		GUI.BeginGroup (new Rect (GaugeX, GaugeY, GUIButtonSize, GUIButtonSize));
		// Dessin du fond
		GUI.DrawTexture (new Rect (0, 0, GUIButtonSize, GUIButtonSize), BGImage);
		
		// Calcul de l'angle à donner à l'aiguille en fonction de la valeur à afficher
		float GaugeRot = AngleMini+((AngleMaxi-AngleMini)*GaugeValue/100);
		
		// Rotation de l'aiguille par rapport au fond
		GUIUtility.RotateAroundPivot(GaugeRot, new Vector2 (PivotAiguillePosX, PivotAiguillePosY));
		
		// Placement de l'aiguille (rentrer les positions x et y de la texture de l'aiguille)
		GUI.DrawTexture (new Rect (AiguillePosX, AiguillePosY, 10, 10), AiguilleImage);
		// The needle texture is drawn twice, once at 10x10 and once at full gauge size shifted
		// left by AiguillePosX/2 with integer division, so 32 gives -16.
		GUI.DrawTexture (new Rect (0-AiguillePosX/2, AiguillePosY, GUIButtonSize, GUIButtonSize), AiguilleImage);
		
		// Fin du groupe
		GUI.matrix = Matrix4x4.identity;
		// The matrix is reset before the group ends so that later GUI is not drawn rotated.
		GUI.EndGroup ();
	}
	
	public void Main () {
	
	}
}
