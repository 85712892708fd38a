/*
 * Moves an object around a looping route of waypoints given as offsets from its own position, and
 * restarts the route on each new game wave. WidgetMovementData carries the waypoints, speed and
 * pause for JSON serialization. OnEnable adds a kinematic Rigidbody2D if none exists, so the Move
 * coroutine can step the object with MovePosition.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class WidgetMovementData
{
    public WidgetMovementData(UnityEngine.Vector2[] wayPoints, float speed, float pause)
    {
        WayPoints = wayPoints;
        Speed = speed;
        Pause = pause;
    }

    public WidgetMovementData()
    {
    }

	[Tools.JsonSerializable]
	public UnityEngine.Vector2[] WayPoints { get; private set; }

	[Tools.JsonSerializable]
	public float Speed { get; private set; }

	[Tools.JsonSerializable]
	public float Pause { get; private set; }
}

public class WidgetMovement : MonoBehaviour
{
	public Vector2[] _wayPoints;
	public float speed = 10.0f;
	public float pause = 1.0f;

	public WidgetMovementData ToData()
	{
        return new WidgetMovementData(_wayPoints, speed, pause);
	}

	/// <summary>
	/// Converts offsets into world points: the origin is prepended, then every point is shifted by
	/// the current position. For example, position (5,0) with waypoint (2,0) gives (5,0),(7,0).
	/// Always returns at least one point.
	/// </summary>
	Vector2[] GetPath()
	{
		var zeroPos = new Vector2(transform.position.x, transform.position.y);
		var path = _wayPoints != null ?
			_wayPoints.ToList() :
			new List<Vector2>();
		path.Insert(0, Vector2.zero);

		for (int i = 0; i < path.Count; ++i)
		{
			path[i] += zeroPos;
		}
		return path.ToArray();
	}

	// Use this for initialization
	void Start()
	{
		WelriTra.Game.Instance.NewWave.AddListener(StartMovement);
	}

	void StartMovement()
	{
		// Stopping first keeps only one Move running. Because GetPath reads the current position,
		// a restart mid-route bases the new path on wherever the widget stopped.
		StopAllCoroutines();
		StartCoroutine(Move());
	}

    void OnEnable()
    {
        if (gameObject.GetComponent<Rigidbody2D>() == null)
        {
            var rigid = gameObject.AddComponent<Rigidbody2D>();
            rigid.isKinematic = true;
            rigid.interpolation = RigidbodyInterpolation2D.Interpolate;
        }
    }

    void OnDestroy()
    {
        if (WelriTra.Game.Instance != null)
            WelriTra.Game.Instance.NewWave.RemoveListener(StartMovement);
        var rigid = gameObject.GetComponent<Rigidbody2D>();
        if (rigid != null)
            Destroy(rigid);
    }

    IEnumerator Move()
    {
        Vector2[] path = GetPath();

        if (path.Length > 0)
        {
            var rb = this.GetComponent<Rigidbody2D>();
            int currentTargetIndex = 0;
            transform.position = path[0];

            while (true) // repeat indefinitely
            {
                currentTargetIndex++;
                // Wrapping to 0 makes the last leg return to the starting point.
                if (currentTargetIndex >= path.Length)
                {
                    currentTargetIndex = 0;
                }

                Vector2 target = path[currentTargetIndex];
                // Each fixed step moves at most speed times deltaTime toward the target. A
                // one-point path already sits on its only target, so it just waits out the pause
                // again and again.
                while (((Vector2)transform.position) != target) // travel to target
                {
                    rb.MovePosition((Vector2.MoveTowards(transform.position, target, Time.deltaTime * speed)));
                    yield return new WaitForFixedUpdate();
                }

                yield return new WaitForSeconds(pause); // wait here for X seconds
            }
        }
        else
        {
            yield return null;
        }
    }

    void OnDrawGizmosSelected()
    {
        Vector2 [] path = GetPath();
        // draw line back to the start point to cycle forward through checkpoints
        if (path.Length > 0)
        {
            for (int i = 0; i < path.Length; i++)
            {
                Gizmos.color = Color.red;
                // The modulo closes the loop, e.g. with 3 points, i = 2 links back to index 0.
                Gizmos.DrawLine(path[i], path[(i + 1) % path.Length]);
            }
        }
    }
}
