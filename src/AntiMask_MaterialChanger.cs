/*
 * Declares a MonoBehaviour with no members, so attaching it adds no behaviour.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class AntiMask_MaterialChanger : MonoBehaviour
{

}
