/*
 * Shows the block's visible model. Awake caches all renderers, including inactive ones. Refresh
 * puts one material from m_materials on every renderer and activates at most one backdrop prop,
 * and LookAt turns the model to face left or right.
 */
using System;
using UnityEngine;
using CylaNo;

namespace CylaNo
{
    // 블럭의 보이는 모델. ( Block.RootTransform 아래, Block.Prefab )
    public class BlockPrefab : MonoBehaviour
    {
        public Material[] m_materials = new Material[0];                // 재질 ( Block.MaterialID )
        public GameObject[] m_props = new GameObject[0];                // 뒷배경 소품 ( Type.EProp.Prop_1 ~ )
        void Awake()
        {
            m_transform = base.transform;
            m_renderers = GetComponentsInChildren<Renderer>( true );
        }
        public void Refresh( int material_id, Type.EProp prop )
        {
            // An out-of-range id leaves the current materials as they are.
            if( 0 <= material_id && material_id < m_materials.Length )
            {
                for( int i=0;i<m_renderers.Length;i++ )
                {
                    m_renderers[i].sharedMaterial = m_materials[material_id];
                }
            }
            for( int i=0;i<m_props.Length;i++ )
            {
                // A prop whose integer value is 1 activates the first entry; a value matching no
                // index deactivates every prop.
                m_props[i].SetActive( (int)prop == i + 1 );
            }
        }
        // 좌우를 본다. ( 골 블럭 : 결과 블럭 쪽 )
        public void LookAt( Type.EDirection dir )
        {
            // Left turns the model 180 degrees about y; any other direction restores the identity
            // rotation.
            m_transform.localRotation = ( Type.EDirection.Left == dir ) ? Quaternion.Euler( 0.0f, 180.0f, 0.0f ) : Quaternion.identity;
        }
        //! members
        private Transform m_transform;
        private Renderer[] m_renderers;
    }
}
