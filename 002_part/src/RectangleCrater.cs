/*
 * Lays out a rectangular crater from four stretchable wall sprites and four corner pieces, and
 * fits box colliders to the walls. Start caches the named children and runs the layout once.
 * onSetup reruns the layout and snaps each FinishLine in the scene onto the wall nearest to it. A
 * wall that holds a finish line has its own collider turned off and gets two collider-only copies
 * as children; the wall's child count keeps updateColliders from turning that collider back on.
 * resetExtraColliders removes the copies so the next setup starts clean.
 */
using UnityEngine;
using System.Collections;
using Holoville.HOTween.Core;
using Holoville.HOTween;

[ExecuteInEditMode]
[System.Serializable]
public class RectangleCrater : MonoBehaviour
{
		public int width;
		public int height;
		public int colliderDepth = 50;
		public int finishLineOffset = 35;
		public FinishLine[] finishLines;
		private int cornerSize = 435;
		private int cornerOffset = 93;
		private int colliderWidth = 120;
		private tk2dBaseSprite leftWall;
		private tk2dBaseSprite rightWall;
		private tk2dBaseSprite topWall;
		private tk2dBaseSprite bottomWall;
		private Transform cornerLeftBottom;
		private Transform cornerLeftTop;
		private Transform cornerRightBottom;
		private Transform cornerRightTop;
		private int cornerX;
		private int cornerY;
		/// <summary>
		/// Holds the copies made by addExtraColliders so resetExtraColliders can destroy them; it
		/// stays null until the first copy is made.
		/// </summary>
		private ArrayList extraColliders;

		// Use this for initialization
		public virtual void Start ()
		{
				
				// Children are looked up by exact name, so a missing child makes the chained
				// GetComponent call throw.
				leftWall = this.transform.Find ("LeftWall").GetComponent (typeof(tk2dBaseSprite)) as tk2dBaseSprite;
				rightWall = this.transform.Find ("RightWall").GetComponent (typeof(tk2dBaseSprite)) as tk2dBaseSprite;
				topWall = this.transform.Find ("TopWall").GetComponent (typeof(tk2dBaseSprite)) as tk2dBaseSprite;
				bottomWall = this.transform.Find ("BottomWall").GetComponent (typeof(tk2dBaseSprite)) as tk2dBaseSprite;
				cornerLeftBottom = this.transform.Find ("CornerLeftBottom");
				cornerLeftTop = this.transform.Find ("CornerLeftTop");
				cornerRightBottom = this.transform.Find ("CornerRightBottom");
				cornerRightTop = this.transform.Find ("CornerRightTop");
				finishLines = FindObjectsOfType (typeof(FinishLine)) as FinishLine[];
				updatePosition ();
				updateColliders ();
				
		}
	
		// Update is called once per frame
		public virtual void Update ()
		{
		}
		/// <summary>
		/// Each wall sits half the width or height from the centre, using integer division, so a
		/// width of 1001 puts the left wall at -500. A wall's visible length is its side minus two
		/// corners, so a width of 2000 gives 2000 - 870 = 1130.
		/// </summary>
		public virtual void updatePosition ()
		{
				leftWall.transform.localPosition = new Vector3 (-width / 2, 0, 0);
				rightWall.transform.localPosition = new Vector3 (width / 2, 0, 0);
				topWall.transform.localPosition = new Vector3 (0, height / 2, 0);
				bottomWall.transform.localPosition = new Vector3 (0, -height / 2, 0);
				Vector3 leftSize = leftWall.visibleSize;
				leftSize.x = height - cornerSize * 2;
				leftWall.visibleSize = leftSize;
				Vector3 rightSize = rightWall.visibleSize;
				rightSize.x = height - cornerSize * 2;
				rightWall.visibleSize = rightSize;
				Vector3 topSize = topWall.visibleSize;
				topSize.x = width - cornerSize * 2;
				topWall.visibleSize = topSize;
				Vector3 bottomSize = bottomWall.visibleSize;
				bottomSize.x = width - cornerSize * 2;
				bottomWall.visibleSize = bottomSize;
				// Example: a width of 2000 gives (2000 - 435 + 93) / 2 = 829, so the corners sit
				// at x = ±829.
				cornerX = (width - cornerSize + cornerOffset) / 2;
				cornerY = (height - cornerSize + cornerOffset) / 2;
				cornerLeftBottom.localPosition = new Vector3 (-cornerX, -cornerY, 0);
				cornerLeftTop.localPosition = new Vector3 (-cornerX, cornerY, 0);	
				cornerRightBottom.localPosition = new Vector3 (cornerX, -cornerY, 0);	
				cornerRightTop.localPosition = new Vector3 (cornerX, cornerY, 0);
		}
		
		public virtual void onSetup ()
		{
				// onSetup only works in the editor, where ExecuteInEditMode runs this component;
				// in play mode it returns before changing anything.
				if (Application.isPlaying) {
						return;
				}
				Vector3 finishLinePos;
				// Removing old copies first leaves the walls without children, so updateColliders
				// below turns their colliders back on before finish lines turn them off again.
				resetExtraColliders ();
				finishLines = FindObjectsOfType (typeof(FinishLine)) as FinishLine[];
				updatePosition ();
				this.updateColliders ();
				if (finishLines != null) {
						foreach (FinishLine line in finishLines) {
								finishLinePos = line.transform.position;
								Vector3 angles;
								Vector3 position;
								// The wall is picked by the larger axis of the line's world
								// position, and a tie such as (500, 500) goes to top or bottom.
								// Example: a line at (300, -800) goes to the bottom wall, is
								// turned to 180 degrees and moves to y = -height/2 -
								// finishLineOffset.
								if (Mathf.Abs (finishLinePos.x) > Mathf.Abs (finishLinePos.y)) {
										if (finishLinePos.x > 0) {
												
												angles = line.transform.localEulerAngles;
												angles.z = -90;
												line.transform.localEulerAngles = angles;
												position = line.transform.localPosition;
												position.x = rightWall.transform.localPosition.x + finishLineOffset;
												line.transform.localPosition = position;
												
												// Each finish line adds two more copies, so two
												// lines on one wall leave four.
												this.addExtraColliders (rightWall);
										} else {
												angles = line.transform.localEulerAngles;
												angles.z = 90;
												line.transform.localEulerAngles = angles;
												position = line.transform.localPosition;
												position.x = leftWall.transform.localPosition.x - finishLineOffset;
												line.transform.localPosition = position;
												
												this.addExtraColliders (leftWall);
										}
								} else {
										
										if (finishLinePos.y > 0) {
												angles = line.transform.localEulerAngles;
												angles.z = 0;
												line.transform.localEulerAngles = angles;
												position = line.transform.localPosition;
												position.y = topWall.transform.localPosition.y + finishLineOffset;
												line.transform.localPosition = position;
												this.addExtraColliders (topWall);
										} else {
												angles = line.transform.localEulerAngles;
												angles.z = 180;
												line.transform.localEulerAngles = angles;
												position = line.transform.localPosition;
												position.y = bottomWall.transform.localPosition.y - finishLineOffset;
												line.transform.localPosition = position;
												this.addExtraColliders (bottomWall);
										}
								}
						}
				}
				Debug.LogWarning ("Crater setup is complete");
				
		}
		public virtual void updateColliders ()
		{
				
				BoxCollider leftCollider = leftWall.GetComponent (typeof(BoxCollider)) as BoxCollider;
				BoxCollider rightCollider = rightWall.GetComponent (typeof(BoxCollider)) as BoxCollider;
				BoxCollider topCollider = topWall.GetComponent (typeof(BoxCollider)) as BoxCollider;
				BoxCollider bottomCollider = bottomWall.GetComponent (typeof(BoxCollider)) as BoxCollider;
				
				// Collider length follows the wall's visible length, so updatePosition must run
				// first.
				leftCollider.size = new Vector3 (leftWall.visibleSize.x, -colliderWidth, colliderDepth);
				// Colliders are only turned on here, never off, so a wall with children keeps
				// whatever state addExtraColliders left it in.
				if (leftWall.transform.childCount == 0) {
						leftCollider.enabled = true;
				}
				(rightCollider.GetComponent (typeof(BoxCollider)) as BoxCollider).size = new Vector3 (rightWall.visibleSize.x, colliderWidth, colliderDepth);	
				if (rightWall.transform.childCount == 0) {
						rightCollider.enabled = true;
				}
				
				(topCollider.GetComponent (typeof(BoxCollider)) as BoxCollider).size = new Vector3 (topWall.visibleSize.x, colliderWidth, colliderDepth);	
				if (topWall.transform.childCount == 0) {
						topCollider.enabled = true;
				}
				
				(bottomCollider.GetComponent (typeof(BoxCollider)) as BoxCollider).size = new Vector3 (bottomWall.visibleSize.x, -colliderWidth, colliderDepth);	
				if (bottomWall.transform.childCount == 0) {
						bottomCollider.enabled = true;
				}
				
		}
		
		public virtual void addExtraColliders (tk2dBaseSprite wall)
		{
				GameObject copy = null;
				
				// Instantiate clones the whole wall hierarchy, so on the second pass the clone
				// also carries ExtraCollider0; clearChildren strips those children so each copy is
				// a single collider.
				for (var i = 0; i < 2; i++) {
						copy = Instantiate (wall.gameObject) as GameObject;
						copy.name = "ExtraCollider" + i;
						copy.transform.parent = wall.transform;
						(copy.GetComponent (typeof(BoxCollider)) as BoxCollider).size = 
						new Vector3 ((copy.GetComponent (typeof(tk2dBaseSprite)) as tk2dBaseSprite).visibleSize.x, colliderWidth, colliderDepth);
						clearChildren (copy);
						// Removing the sprite keeps the copy from being drawn while its box
						// collider stays.
						DestroyImmediate (copy.GetComponent (typeof(tk2dBaseSprite)) as tk2dBaseSprite);
						if (extraColliders == null) {
								extraColliders = new ArrayList ();
						}
						extraColliders.Add (copy);	
						
				}
				(wall.GetComponent (typeof(BoxCollider)) as BoxCollider).enabled = false;
		}
		
		/// <summary>
		/// Destroying the wall children already takes the copies, because they are parented there.
		/// The list is then set back to null.
		/// </summary>
		public virtual void resetExtraColliders ()
		{
				clearChildren (leftWall.gameObject);
				clearChildren (rightWall.gameObject);
				clearChildren (bottomWall.gameObject);
				clearChildren (topWall.gameObject);
				if (extraColliders != null) {
						foreach (GameObject g in extraColliders) {
								DestroyImmediate (g);	
						}
						extraColliders.Clear ();
						extraColliders = null;	
						
				}
				
				
				
		}
		
		/// <summary>
		/// Children are collected before any are destroyed, because destroying them during the
		/// transform loop would change the collection being walked.
		/// </summary>
		public virtual void clearChildren (GameObject parent)
		{
				ArrayList children = new ArrayList ();
				foreach (Transform child in parent.transform) {
						children.Add (child.gameObject);
				}
				foreach (GameObject child in children) {
						DestroyImmediate (child);
				}
				
		}
}
