#region File Description
//-----------------------------------------------------------------------------
// $Id$
//-----------------------------------------------------------------------------
#endregion

#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
#endregion

namespace WindowsGame1
{
	/// <summary>
	/// Static registry of one game camera per player slot plus a shared debug camera, where
	/// ActiveCameras holds the camera each slot currently renders with; slots index Cameras
	/// directly, which has four entries, so a slot must be below both four and MaxPlayers.
	/// </summary>
	static class CameraManager
	{
		#region Basic Update and Initialize function
		static public void Update(float elapsedTime)
		{
			for(int i = 0; i < GameConstants.MaxPlayers; ++i)
			{
				// An empty slot is filled lazily with that player's own game camera, so no setup
				// call is needed before the first Update.
				if(ActiveCameras[i] == null)
				{
					ActiveCameras[i] = Cameras[i];
				}
			
				ActiveCameras[i].Update(elapsedTime);
			}
		}
		#endregion

		#region Accessors
		static public Camera GetCamera(int playerIndex)
		{
			// Same lazy fill as Update, so a camera can be fetched before Update has ever run.
			if (ActiveCameras[playerIndex] == null)
			{
				ActiveCameras[playerIndex] = Cameras[playerIndex];
			}

			return ActiveCameras[playerIndex];
		}
		#endregion

		#region Debug
		static public void EnableDebugCam(bool enable)
		{
			bDebugCamEnabled = enable;

			// Only player 0's slot is swapped; the debug camera copies that game camera's
			// position, target and up, so switching on starts from the same view.
			if (bDebugCamEnabled)
			{
				ActiveCameras[0] = DebugCamera;
				DebugCamera.CameraPosition = Cameras[0].CameraPosition;
				DebugCamera.CameraTarget = Cameras[0].CameraTarget;
				DebugCamera.CameraUp = Cameras[0].CameraUp;
			
			}
			else
			{
				// The debug camera keeps its last pose here, but that pose is overwritten on the
				// next enable.
				ActiveCameras[0] = Cameras[0];
			}
		}

		static public bool IsDebugCamEnabled()
		{
			return bDebugCamEnabled;
		}
		#endregion

		#region Data Members
		static public Camera[] Cameras = { new GameCamera(), new GameCamera(), new GameCamera(), new GameCamera()};
		static public Camera DebugCamera = new DebugCamera();
		/// <summary>
		/// Starts all null and is filled on first use by Update or GetCamera.
		/// </summary>
		static public Camera[] ActiveCameras = new Camera[GameConstants.MaxPlayers];
		static public bool bDebugCamEnabled = false;
		#endregion
	}
}
