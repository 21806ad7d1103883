using UnityEngine;

/// <summary>
/// Forwards animation events of the situation intro to the intro controller.
/// </summary>
public class SituationIntroAnimationProxy : MonoBehaviour {

	/// <summary>
	/// Called when the animation wants to start the first type-writer effect.
	/// </summary>
	public void playDialog1() {
		// Each method is invoked by name from animation events, so renaming any of them silently
		// breaks the intro animation.
		Singleton<IntroController>.instance.onDialog1ShouldShow();
	}

	/// <summary>
	/// Called when the animation wants to start the second type-writer effect.
	/// </summary>
	public void playDialog2() {
		Singleton<IntroController>.instance.onDialog2ShouldShow();
	}

	/// <summary>
	/// Called when the animation wants to start the third type-writer effect.
	/// </summary>
	public void playDialog3() {
		Singleton<IntroController>.instance.onDialog3ShouldShow();
	}

	/// <summary>
	/// Called when the fade-in of the intro has finished.
	/// </summary>
	public void fadeInFinished() {
		// Forwards to a controller method spelled with "Finsihed"; the call must match that
		// spelling as it stands.
		Singleton<IntroController>.instance.onSituationIntroFadeinFinsihed();
	}

	/// <summary>
	/// Called when the fade-out of the intro has finished.
	/// </summary>
	public void fadeoutFinished() {
		Singleton<IntroController>.instance.onSituationIntroEnded();
	}
}
