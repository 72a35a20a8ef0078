// Stands in for the UnityEngine.SocialPlatforms namespace: one type so `using UnityEngine.SocialPlatforms;` (FreelineSetting.cs) compiles.
namespace UnityEngine.SocialPlatforms { public interface ILocalUser { } }
