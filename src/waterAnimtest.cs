/*
 * Builds a looping clip at start that moves the child objects Box0 and Box1 along local y in
 * opposite phase. Each one dips by 0.15 over an 8-second cycle. The clip is added to this object's
 * Animation component and played.
 */
using UnityEngine;

public class waterAnimtest : MonoBehaviour
{
	// Use this for initialization
	void Start ()
    {
        AnimationClip testclip = new AnimationClip();
        // create a curve to move the GameObject and assign to the clip
        AnimationCurve curve1 = new AnimationCurve();
        curve1.keys = new Keyframe[] {new Keyframe(0.0f, 0.0f, 0.0f, 0.0f), new Keyframe(4.0f, -0.15f, 0.0f, 0.0f), new Keyframe(8.0f, 0.0f, 0.0f, 0.0f)};
        AnimationCurve curve2 = new AnimationCurve();
        curve2.keys = new Keyframe[] { new Keyframe(0.0f, -0.15f, 0.0f, 0.0f), new Keyframe(4.0f, 0.0f, 0.0f, 0.0f), new Keyframe(8.0f, -0.15f, 0.0f, 0.0f) };
        testclip.SetCurve("Box0", typeof(Transform), "m_LocalPosition.y", curve1);
        testclip.SetCurve("Box1", typeof(Transform), "m_LocalPosition.y", curve2);
        testclip.wrapMode = WrapMode.Loop;
        animation.AddClip(testclip, "test");
        animation.Play("test");
	}
}
