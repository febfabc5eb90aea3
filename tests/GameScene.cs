// The one Game scene of the run, shared by the tests that need it, in the order of their names: the
// scripts keep static state across scene loads, as in Unity.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public sealed class GameScene
{
    public GameScene()
    {
        Play.Start(false);
        SceneManager.LoadNow(2);
        Play.Frames(100);
    }

    public static Room Room(int number)
    {
        return Pooler.rooms[number];
    }

    public static void PlacePlayer(Vector3 position)
    {
        Player.instance.transform.position = position;
        Player.playerRigidbody.velocity = Vector3.zero;
    }

    /// <summary>Turns the player's look to a horizontal direction.</summary>
    public static void Face(Vector3 direction)
    {
        Player.instance.lookHorizontal = (float)Math.Atan2(direction.x, direction.z) * Mathf.Rad2Deg;
        Player.instance.lookVertical = 0;
    }

    /// <summary>An open door of the room that leads somewhere.</summary>
    public static Portal LinkedPortal(Room room, Room not = null)
    {
        return room.roomPortals.First(p => p != null && p.targetPortal != null && p.targetPortal.room != not);
    }

    /// <summary>
    /// Stands the player a step in front of the door, facing it, and walks on. The rooms' meshes are
    /// empty placeholders, so there is no floor at the door: the player starts a little above it and
    /// crosses before falling out of the doorway.
    /// </summary>
    public static bool WalkThrough(Portal portal)
    {
        Portal target = portal.targetPortal;
        PlacePlayer(portal.transform.position + portal.transform.forward * 0.8f + Vector3.up * 0.5f);
        Face(-portal.transform.forward);
        Input.SetKey(KeyCode.W, true);
        bool arrived = Play.Until(() => Vector3.Distance(Player.instance.transform.position, target.transform.position) < 3, 60);
        Input.SetKey(KeyCode.W, false);
        Play.Frames(2);
        return arrived;
    }

    /// <summary>The terrain's surface at an offset from the room's centre.</summary>
    public static Vector3 Ground(Room room, float x, float z)
    {
        Vector3 position = room.transform.position + new Vector3(x, 0, z);
        position.y = room.roomTerrain.transform.position.y + room.roomTerrain.SampleHeight(position);
        return position;
    }

    /// <summary>A level patch of terrain above the water, near the room's centre.</summary>
    public static Vector3 DryGround(Room room)
    {
        for (int x = -60; x <= 60; x += 4)
        {
            for (int z = -60; z <= 60; z += 4)
            {
                Vector3 p = Ground(room, x, z);
                if (p.y > 7.5f && Math.Abs(Ground(room, x + 3, z).y - p.y) < 0.2f && Math.Abs(Ground(room, x, z + 3).y - p.y) < 0.2f && Math.Abs(Ground(room, x + 6, z).y - p.y) < 0.4f)
                {
                    return p;
                }
            }
        }
        throw new InvalidOperationException("no dry ground in " + room.name);
    }

    /// <summary>Stands the player on whatever is below the point and lets it settle.</summary>
    public static void StandAt(Vector3 position)
    {
        PlacePlayer(position + Vector3.up * 0.2f);
        Play.Frames(2);
        Assert.True(Play.Until(() => Player.instance.isGrounded && Player.playerRigidbody.velocity.magnitude < 0.1f, 120));
    }
}
