// Stand-in for the Bone2D skeletal animation runtime (a renderer): an Armature plays its named
// animations on its Animator and calls back when one ends; a Slot shows one of its child displays.
using System;
using UnityEngine;

namespace Bone2D
{
    public class Armature : MonoBehaviour
    {
        public Animator animator;
        public string[] anims = new string[0];
        public Color color = Color.white;
        float m_AnimIndex;
        string m_Playing;
        Action m_OnComplete;

        // Writing the index plays that animation.
        public float animIndex
        {
            get { return m_AnimIndex; }
            set { m_AnimIndex = value; PlayAnimationByIndex((int)value); }
        }

        public void PlayAnimationByIndex(int index, Action onComplete = null)
        {
            if (index < 0 || index >= anims.Length) return;
            if (animator == null) animator = GetComponent<Animator>();
            m_AnimIndex = index;
            m_Playing = anims[index];
            m_OnComplete = onComplete;
            animator.Play(m_Playing);
        }

        void Update()
        {
            if (m_OnComplete == null) return;
            AnimatorStateInfo info = animator.GetCurrentAnimatorStateInfo(0);
            if (!info.IsName(m_Playing)) m_OnComplete = null;
            else if (info.normalizedTime >= 1f)
            {
                Action done = m_OnComplete;
                m_OnComplete = null;
                done();
            }
        }
    }

    public class Slot : MonoBehaviour
    {
        public Color color = Color.white;
        int m_DisplayIndex;

        // Shows the child at that index and hides the others; -1 hides them all.
        public int displayIndex
        {
            get { return m_DisplayIndex; }
            set
            {
                m_DisplayIndex = value;
                for (int i = 0; i < transform.childCount; i++) transform.GetChild(i).gameObject.SetActive(i == value);
            }
        }
    }
}
