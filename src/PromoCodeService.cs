/*
 * Service subclass that uses the base request handling as it stands.
 */
using UnityEngine;
using FLU;

public class PromoCodeService : FLU.Service
{

}
