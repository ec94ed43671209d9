/*
 * Turns a camouflage texture on or off across every MeshRenderer under this object by writing
 * shader properties into each renderer's material. Awake caches the renderers and the property IDs
 * that SetCamouflage relies on. Start applies the inspector defaults when StartsWithCamo is set.
 * SetTilingAndOffset stores new values and re-runs SetCamouflage with the current state and index
 * so that they reach the materials.
 */
using UnityEngine;

namespace Falcon
{
	public class Camouflage : MonoBehaviour
	{
		[SerializeField]
		Vector2 StartTiling = new Vector2( 0.2f, 0.2f );
		[SerializeField]
		Vector2 StartOffset = new Vector2( 0.0f, 0.0f );
		[SerializeField]
		bool StartsWithCamo;
		[SerializeField]
		int StartCamoIndex;
		[SerializeField]
		Texture[] CamoTextures = new Texture[0];
		MeshRenderer[] meshes;

		private Vector2 tiling = new Vector2( 0.2f, 0.2f );
		private Vector2 offset = new Vector2( 0.0f, 0.0f );
		private int camoIndex = 0;
		private bool isCamoOn;
		public int NumberOfCamos {  get { return CamoTextures.Length; } }
		public bool HasCamo { get { return NumberOfCamos > 0; } }

		int camoTextureId = -1;
		int camoFactorId = -1;
		int camoTextureTilingOffsetId = -1;
		private void Awake()
		{
			meshes = GetComponentsInChildren<MeshRenderer>();
			camoTextureId = Shader.PropertyToID( "_CamoTex" );
			camoTextureTilingOffsetId = Shader.PropertyToID( "_CamoTex_TO" );
			camoFactorId = Shader.PropertyToID( "_CamoFactor" );
		}

		private void Start()
		{
			if ( StartsWithCamo )
			{
				SetCamouflage( true, StartCamoIndex );
				SetTilingAndOffset( StartTiling, StartOffset );
			}
		}

		public void SetCamouflage( bool enabled, int index )
		{
			isCamoOn = enabled;
			if ( enabled )
			{
				// An index past the end is clamped to the last texture: 5 with three textures
				// selects index 2.
				camoIndex = Mathf.Min( index, CamoTextures.Length - 1 );
				foreach ( MeshRenderer mesh in meshes )
				{
					// Renderer.material gives each renderer its own material instance, so other
					// objects that share the asset keep their look.
					mesh.material.SetFloat( camoFactorId, 1.0f );
					mesh.material.SetTexture( camoTextureId, CamoTextures[camoIndex] );
					mesh.material.SetVector( camoTextureTilingOffsetId, new Vector4( tiling.x, tiling.y, offset.x, offset.y ) );
				}
			}
			else
			{
				foreach ( MeshRenderer mesh in meshes )
				{
					mesh.material.SetFloat( camoFactorId, 0.0f );
					// Turning camo off writes the identity tiling and offset (1, 1, 0, 0) to the
					// shader but keeps the stored values for the next enable.
					mesh.material.SetVector( camoTextureTilingOffsetId, new Vector4( 1.0f, 1.0f, 0.0f, 0.0f ) );
				}
			}
		}

		public void SetTilingAndOffset( Vector2 tiling, Vector2 offset )
		{
			this.tiling = tiling;
			this.offset = offset;

			SetCamouflage( isCamoOn, camoIndex );
		}


	}
}
