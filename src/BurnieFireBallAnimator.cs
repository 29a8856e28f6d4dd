/*
 * Tweens this object from a start to an end point, carrying a fireball sprite rotated along the
 * path, then swaps to an explosion. The first callback fires on arrival, and the second fires once
 * Update sees the explosion has stopped playing.
 */
using System;
using UnityEngine;

public class BurnieFireBallAnimator : MonoBehaviour
{
	public ParticleSystem Projectile;
	public ParticleSystem Explosion;
	public Material FireballMaterial;
	private Action _projectileCompleteCallBack;
	private Action _explosionCompleteCallBack;

	private GameObject _fireballGO;
	
	public void Update()
	{
		// The explosion is active only between ProjectileComplete and ExplosionComplete, and
		// ExplosionComplete deactivates it, so this poll fires once per shot.
		if (Explosion.gameObject.activeSelf)
		{
			if (!Explosion.isPlaying)
				ExplosionComplete();
		}
	}
	
	public void FireProjectileAt(Vector3 startPosition, Vector3 endPosition, float speed, Action projectileCompleteCallBack, Action explosionCompleteCallBack)
	{
		_projectileCompleteCallBack = projectileCompleteCallBack;
		_explosionCompleteCallBack = explosionCompleteCallBack;

		// Degrees of the travel direction; an end point straight above the start gives Atan2(dy,
		// 0) = 90.
		float angle = Mathf.Atan2(endPosition.y - startPosition.y, endPosition.x - startPosition.x) * 180 / Mathf.PI;

		_fireballGO = new GameObject("Fireball");
		_fireballGO.transform.SetParentMaintainingTransform(gameObject.transform);
		_fireballGO.SetLayerRecursively(gameObject.layer);
		_fireballGO.transform.rotation = Quaternion.Euler(0,0, angle);
		_fireballGO.transform.localScale = new Vector3(0.5f, 0.5f, 0);
		// speed is used as the tween duration, so the sprite grows from half to full size over the
		// first third of the flight.
		Go.to(_fireballGO.transform, speed / 3, new GoTweenConfig().vector3Prop("localScale", new Vector3(1f, 1f, 0)));
		SpriteSheetMesh burnieAnim1 =_fireballGO.AddComponent<SpriteSheetMesh>();
		burnieAnim1.Setup(new Material(FireballMaterial));

		// Kept inactive so the Update poll cannot report an explosion before arrival.
		Explosion.gameObject.SetActive(false);
		Projectile.Play();

		transform.position = startPosition;
		Go.to(transform, speed, new GoTweenConfig().vector3Prop("position", endPosition))
			.setOnCompleteHandler((obj) => { ProjectileComplete(); });
	}
	
	private void ProjectileComplete()
	{
		Destroy(_fireballGO);
		// The projectile callback runs before the explosion starts.
		_projectileCompleteCallBack();
		Projectile.Stop();
		
		Explosion.gameObject.SetActive(true);
		Explosion.Play();
	}
	
	private void ExplosionComplete()
	{
		Explosion.Stop();
		Explosion.gameObject.SetActive(false);
		_explosionCompleteCallBack();
	}
	
	public void Destroy()
	{
	}
}
