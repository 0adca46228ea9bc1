// Stand-in for Photon PUN classic 1.x: PhotonView, the network identity of a GameObject, and its RPCs.
// Not Photon's code: written from the callers and Photon's public API documentation.
using System;
using System.Globalization;
using System.Reflection;
using System.Runtime.ExceptionServices;

public class PhotonView : UnityEngine.MonoBehaviour
{
    public int viewID;
    // The actor number of the owner; 0 = a scene object, controlled by the master client.
    public int ownerId;

    public PhotonPlayer owner
    {
        get { return ownerId == 0 ? PhotonNetwork.masterClient : PhotonNetwork.FindPlayer(ownerId); }
    }

    public bool isMine
    {
        get { return ownerId == PhotonNetwork.player.ID || (ownerId == 0 && PhotonNetwork.isMasterClient); }
    }

    void Awake()
    {
        viewID = PhotonNetwork.AllocateViewID(viewID);
    }

    // Sends the RPC to the target's players. Only this process's player is ever in a room, so All runs it
    // here at once, as PUN runs its own share locally; Others reaches nobody.
    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        if (!PhotonNetwork.connected || PhotonNetwork.room == null)
        {
            PhotonNetwork.Warn("RPC \"" + methodName + "\" not sent: RPCs can only be sent in rooms.");
            return;
        }
        if (target == PhotonTargets.All)
        {
            ExecuteRpc(methodName, parameters ?? new object[0]);
        }
    }

    // Calls the [PunRPC] method of that name (public or not) on each MonoBehaviour of this GameObject,
    // with the arguments converted to its parameter types.
    internal void ExecuteRpc(string methodName, object[] args)
    {
        int receivers = 0;
        foreach (UnityEngine.MonoBehaviour script in gameObject.GetComponents<UnityEngine.MonoBehaviour>())
        {
            MethodInfo method = null;
            object[] converted = null;
            for (Type t = script.GetType(); t != null && method == null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == methodName && m.IsDefined(typeof(PunRPC), true))
                    {
                        converted = ConvertArgs(m.GetParameters(), args);
                        if (converted != null)
                        {
                            method = m;
                            break;
                        }
                    }
                }
            }
            if (method == null)
            {
                continue;
            }
            receivers++;
            try
            {
                method.Invoke(script, converted);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }
        if (receivers == 0)
        {
            PhotonNetwork.Warn("PhotonView with ID " + viewID + " has no method \"" + methodName + "\" marked with [PunRPC] that takes these " + args.Length + " arguments.");
        }
    }

    // Null when the arguments don't fit the parameters. Numbers are converted between primitive types,
    // enums from their numbers and back.
    static object[] ConvertArgs(ParameterInfo[] parameters, object[] args)
    {
        if (parameters.Length != args.Length)
        {
            return null;
        }
        object[] result = new object[args.Length];
        for (int i = 0; i < args.Length; i++)
        {
            Type type = parameters[i].ParameterType;
            object arg = args[i];
            if (arg == null ? !type.IsValueType : type.IsInstanceOfType(arg))
            {
                result[i] = arg;
            }
            else if (arg is IConvertible && !(arg is string) && (type.IsPrimitive || type.IsEnum))
            {
                try
                {
                    result[i] = type.IsEnum ? Enum.ToObject(type, Convert.ToInt64(arg, CultureInfo.InvariantCulture))
                        : Convert.ChangeType(arg, type, CultureInfo.InvariantCulture);
                }
                catch (Exception e) when (e is InvalidCastException || e is OverflowException)
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }
        return result;
    }
}
