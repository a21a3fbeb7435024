/*
 * Empty MonoBehaviour component; it defines no fields or behaviour.
 */
using UnityEngine;

public class USFacebookProfile : MonoBehaviour
{
}
