/*
 * Sets up the two faces of the coin toss model. ToggleFaces shows or hides every face together.
 * LoadFaces picks which of the two materials each face uses, based on who won, then puts the
 * loser's texture on face 0 and the winner's on face 1.
 */
using MGS.Utils;
using UnityEngine;

public class CoinTossObject : MonoBehaviour 
{
    [SerializeField]
    private MeshRenderer[] m_Faces;

    [SerializeField]
    private Material[] m_Materials;

    [SerializeField]
    private MeshRenderer m_BG;

    public MeshRenderer bgRend
    {
        get { return m_BG; }
    }

    public void ToggleFaces(bool v)
    {
        for(int i = 0; i < m_Faces.Length; i++)
            m_Faces[i].gameObject.SetActive(v);
    }

    public void LoadFaces(Sprite winner, Sprite loser, bool winnerIsLocal)
    {
        // When the local player wins, face 1 (the winner's face) gets material 1; otherwise the
        // materials swap, so the winner's face wears material 0.
        if(winnerIsLocal)
        {
            m_Faces[0].sharedMaterial = m_Materials[0];
            m_Faces[1].sharedMaterial = m_Materials[1];
        }
        else
        {
            m_Faces[0].sharedMaterial = m_Materials[1];
            m_Faces[1].sharedMaterial = m_Materials[0];
        }

        // These are shared materials, so changing mainTexture changes every renderer that uses
        // them, not just this coin.
        m_Faces[0].sharedMaterial.mainTexture = loser.texture;
        m_Faces[1].sharedMaterial.mainTexture = winner.texture;
    }
}
