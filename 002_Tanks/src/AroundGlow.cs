/*
 * Moves a particle emitter around the four corners of a RectTransform, one fixed step per frame,
 * and turns it at each corner. InitGlow waits until the first frame ends, reads the corners,
 * places the emitter at the first corner and enables movement. Update then calls
 * MoveCurrentTarget, which advances along the current edge and switches to the next edge once its
 * length is used up. It also ramps the particles' start speed so that they slow near each corner.
 */
using UnityEngine;
using System.Collections;
 
public class AroundGlow : MonoBehaviour
{
		public RectTransform target;
		/// <summary>
		/// Distance moved per frame in world units; it is not scaled by frame time.
		/// </summary>
		public float speed = 0.025f;
		/// <summary>
		/// Highest start speed the ramp reaches; the ramp zone at each end of an edge is this value
		/// times the particle lifetime.
		/// </summary>
		public float particleMaxSpeed = 0.02f;
		private Vector3[] itinarary;
		private int currentTarget;
		private int currentSource;
		private Vector3 currentDirection;
		private Vector3 currentPosition;
		/// <summary>
		/// Length travelled along the current edge; it grows by speed on each step.
		/// </summary>
		private float distance;
		private ParticleSystem particles;

		/// <summary>
		/// Keeps Update from moving or emitting until InitGlow has read the corners.
		/// </summary>
		private bool notInitiated = true;
		
		void Start ()
		{
			notInitiated = true;
			
			particles = GetComponent<ParticleSystem>();
			particles.enableEmission = false;
			particles.renderer.sortingLayerName = "Foreground";
				
			StartCoroutine(InitGlow());
		}
		
		public IEnumerator InitGlow()
		{
			yield return new WaitForEndOfFrame();
			
			GetItinarary();
			
			if(itinarary.Length > 1)
			{
				currentTarget = 1;
				distance = 0f;
			
				transform.position = itinarary[0];
			
				StartPlay();
			
				CalculateDirection();
				// setup direction of particle
				CorrectParticleDirection();
				// we must reset their speed to full stop, so they will be adjusted in next update
				ResetParticles();
				currentPosition = itinarary[currentSource];
				transform.position = currentPosition;
			}
			else particles.GetComponent<ParticleSystem>().enableEmission = false;
			
			notInitiated = false;
		}
		
		private void GetItinarary()
		{
			itinarary = new Vector3[4];
			// The corners run bottom-left, bottom-right, top-right, top-left of the rect in world
			// space, at local z of -1, so the path circles the frame.
			itinarary[0] = target.TransformPoint(target.rect.xMin, target.rect.yMin, -1f);
			itinarary[1] = target.TransformPoint(target.rect.xMax, target.rect.yMin, -1f);
			itinarary[2] = target.TransformPoint(target.rect.xMax, target.rect.yMax, -1f);
			itinarary[3] = target.TransformPoint(target.rect.xMin, target.rect.yMax, -1f);
		}
		
		private void CalculateDirection()
		{
			// The source is the corner before the target, wrapping from 0 to the last corner.
			currentSource = (currentTarget != 0) ? currentTarget - 1 : itinarary.Length - 1; 
			// The direction has length speed, so one step moves exactly the amount added to
			// distance.
			currentDirection = Vector3.Normalize(itinarary[currentTarget] - itinarary[currentSource]) * speed;
		}
		
		private void MoveCurrentTarget()
		{
			// Remaining length of the current edge.
			float newDst = Vector3.Distance(itinarary[currentTarget], itinarary[currentSource]) - distance;
			
			if(newDst <= 0)
			{
				// The target wraps from the last corner back to 0, closing the loop.
				currentTarget = (currentTarget != itinarary.Length - 1) ? currentTarget + 1 : 0;
				distance = 0;
				
				CalculateDirection();
				
				CorrectParticleDirection();
				ResetParticles();
				
				// Snaps to the corner just reached, absorbing any overshoot of the last step.
				currentPosition = itinarary[currentSource];
				
				transform.position = new Vector3(currentPosition.x, currentPosition.y, transform.position.z);
			}
			else
			{
				currentPosition = currentPosition + currentDirection;
				distance = distance + speed;
				transform.position = new Vector3(currentPosition.x, currentPosition.y, transform.position.z);
				
				// Example: lifetime 2 and particleMaxSpeed 0.02 give a zone of 0.04; with 0.03
				// left the start speed becomes 0.015, so particles slow before the corner.
				if(newDst <= particleMaxSpeed*particles.startLifetime)
				{
					particles.startSpeed = newDst/particles.startLifetime;
				}
				
				// The same ramp rises from zero at the start of an edge; past both zones the start
				// speed keeps its last ramp value, at most particleMaxSpeed.
				if(distance <= particleMaxSpeed*particles.startLifetime)
				{
					particles.startSpeed = distance/particles.startLifetime;
				}
			}
		}
		
		private void CorrectParticleDirection()
		{
			Vector3 relativePos = itinarary[currentSource] - itinarary[currentTarget];
			// Faces back toward the source corner, along the edge already travelled.
			Quaternion rotation = Quaternion.LookRotation(relativePos);
			transform.rotation = rotation;
		}
		
		private void ResetParticles()
		{
			particles.startSpeed = 0;
		}
		
		public void StartPlay()
		{
			particles.Clear();
			// Restarts the system from a tiny simulated time before playing.
			particles.Simulate(0.0001f, false, true);
			particles.Play();
		}
		
		void Update ()
		{	
			if (!notInitiated)
			{
				// Emission is forced on every frame, and playback restarts if it has stopped.
				particles.enableEmission = true;
				if (!particles.isPlaying)
				{
					StartPlay();
				}
				MoveCurrentTarget();
			}
			else
			{
				particles.enableEmission = false;
			}
		}
}
