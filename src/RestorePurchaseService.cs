/*
 * Service subclass that uses the base request handling as it stands.
 */
using UnityEngine;

public class RestorePurchaseService : FLU.Service
{

}
