/*
 * Builds a second copy of the player's scene and runs one frame. Its login controller must take
 * over usLoginController.instance, with the login screen shown, the main screen hidden and no
 * errors logged. The running controller is restored afterwards.
 */
using UnityEngine;
using Xunit;

// The start: the player's scene wakes on the login screen.
public class PlayerTests
{
    [Fact]
    public void PlayersSceneStartsOnTheLoginScreen()
    {
        var running = World.Canvas.GetComponent<usLoginController>();
        Host.Errors.Clear();
        var canvas = SceneBuilder.Build();
        canvas.SetActive(true);
        Host.Frame();
        try
        {
            Assert.Same(canvas.GetComponent<usLoginController>(), usLoginController.instance);
            Assert.True(canvas.transform.Find("loginUI").gameObject.activeInHierarchy);
            Assert.False(canvas.transform.Find("mainUI").gameObject.activeSelf);
            Assert.Empty(Host.Errors);
        }
        finally
        {
            Object.DestroyImmediate(canvas);
            usLoginController.instance = running;
        }
    }
}
