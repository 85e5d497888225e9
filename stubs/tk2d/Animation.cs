// Stand-in for 2D Toolkit's sprite animation: tk2dSpriteAnimator plays clips
// (tk2dSpriteAnimationClip) from a library (tk2dSpriteAnimation). Nothing is drawn; what is kept
// is timing. A clip lasts frames.Length / fps seconds; a Once clip ends in the first animator
// Update after that time has passed since Play (at the earliest the next frame's), stops and
// calls AnimationCompleted; a Loop clip never ends. There is no art, so a clip name the library
// does not have is added to it as a Once clip with no frames: it ends in the next frame.
using System;
using UnityEngine;

[Serializable]
public class tk2dSpriteAnimationFrame { }

[Serializable]
public class tk2dSpriteAnimationClip {
	public enum WrapMode { Loop, Once }

	public string name = "";
	public tk2dSpriteAnimationFrame[] frames = new tk2dSpriteAnimationFrame[0];
	public float fps = 30;
	public WrapMode wrapMode = WrapMode.Once;

	/// <summary>Seconds from start to end, 0 without frames or fps.</summary>
	public float duration { get { return fps > 0 ? frames.Length / fps : 0; } }
}

public class tk2dSpriteAnimation : UnityEngine.Object {
	public tk2dSpriteAnimationClip[] clips = new tk2dSpriteAnimationClip[0];

	/// <summary>The index of the named clip; a name not in the library is added at the end as a clip with no frames.</summary>
	public int GetClipIdByName(string name) {
		for (int i = 0; i < clips.Length; i++) if (clips[i] != null && clips[i].name == name) return i;
		Array.Resize(ref clips, clips.Length + 1);
		clips[clips.Length - 1] = new tk2dSpriteAnimationClip { name = name };
		return clips.Length - 1;
	}
	public tk2dSpriteAnimationClip GetClipByName(string name) {
		int id = GetClipIdByName(name);
		return clips[id];
	}
	public tk2dSpriteAnimationClip GetClipById(int id) { return id >= 0 && id < clips.Length ? clips[id] : null; }
}

public class tk2dSpriteAnimator : MonoBehaviour {
	/// <summary>Made empty on first use if not given.</summary>
	public tk2dSpriteAnimation Library;
	/// <summary>The clip Play() plays.</summary>
	public int DefaultClipId;
	/// <summary>Called with this animator and the clip when a Once clip ends.</summary>
	public Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip> AnimationCompleted;

	tk2dSpriteAnimationClip currentClip;
	bool playing;
	float clipTime;
	int startFrame, frame;

	public tk2dSpriteAnimationClip CurrentClip { get { return currentClip; } }
	public tk2dSpriteAnimationClip DefaultClip { get { return Library == null ? null : Library.GetClipById(DefaultClipId); } }
	public bool Playing { get { return playing; } }

	tk2dSpriteAnimation library() {
		if (Library == null) Library = new tk2dSpriteAnimation();
		return Library;
	}
	public int GetClipIdByName(string name) { return library().GetClipIdByName(name); }

	/// <summary>Plays the default clip; without one, a nameless clip with no frames.</summary>
	public void Play() { Play(DefaultClip ?? new tk2dSpriteAnimationClip()); }
	public void Play(string name) { Play(library().GetClipByName(name)); }
	/// <summary>Starts the clip from its first frame, unless it is the one already playing.</summary>
	public void Play(tk2dSpriteAnimationClip clip) {
		if (playing && currentClip == clip) return;
		start(clip, 0);
	}
	/// <summary>Starts the current clip (or the default one) over from the given frame.</summary>
	public void PlayFromFrame(int f) { start(currentClip ?? DefaultClip ?? new tk2dSpriteAnimationClip(), f); }

	public void Stop() { playing = false; }
	public void StopAndResetFrame() {
		playing = false;
		setFrame(0);
	}
	/// <summary>Shows the given frame of the current clip; playing goes on from there.</summary>
	public void SetFrame(int f) {
		if (currentClip == null) currentClip = DefaultClip;
		setFrame(f);
	}

	void setFrame(int f) {
		frame = f;
		clipTime = currentClip != null && currentClip.fps > 0 ? f / currentClip.fps : 0;
	}

	void start(tk2dSpriteAnimationClip clip, int f) {
		currentClip = clip;
		playing = true;
		startFrame = Time.frameCount;
		setFrame(f);
	}

	void Update() {
		if (!playing || currentClip == null || Time.frameCount == startFrame) return;
		clipTime += Time.deltaTime;
		tk2dSpriteAnimationClip clip = currentClip;
		int count = clip.frames.Length;
		if (clip.wrapMode == tk2dSpriteAnimationClip.WrapMode.Loop) {
			if (count > 0) frame = (int)(clipTime * clip.fps) % count;
			return;
		}
		if (clipTime < clip.duration - 0.0001f) {
			frame = (int)(clipTime * clip.fps);
			return;
		}
		frame = Math.Max(0, count - 1);
		playing = false;
		if (AnimationCompleted != null) AnimationCompleted(this, clip);
	}
}
