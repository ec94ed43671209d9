using System;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Falcon.Stores
{
    /// <summary>
    /// Fins that unfold after launch: Delay seconds after Deploy, the Deployed part is shown and the
    /// Retracted part hidden.
    /// </summary>
    public class DeployableFins
    {
        /// <summary>True once the fins have unfolded.</summary>
        public bool IsDeployed { get; private set; }

        private readonly FinDeployProperties data;
        private readonly Transform root;
        private readonly Transform deployed;
        private readonly Transform retracted;

        /// <summary>Finds the Deployed and Retracted parts under root and shows the retracted fins.</summary>
        public DeployableFins(FinDeployProperties data, Transform root)
        {
            this.data = data;
            this.root = root;
            deployed = FindChild(root, data.Deployed);
            retracted = FindChild(root, data.Retracted);
            SetDeployed(false);
        }

        /// <summary>Unfolds the fins after the data's Delay.</summary>
        public void Deploy()
        {
            DeployAfterDelay().Forget();
        }

        private async UniTaskVoid DeployAfterDelay()
        {
            await UniTask.Delay(TimeSpan.FromSeconds(data.Delay), ignoreTimeScale: false, PlayerLoopTiming.Update, root.GetCancellationTokenOnDestroy());
            SetDeployed(true);
        }

        private void SetDeployed(bool isDeployed)
        {
            IsDeployed = isDeployed;
            if (deployed != null)
            {
                deployed.gameObject.SetActive(isDeployed);
            }

            if (retracted != null)
            {
                retracted.gameObject.SetActive(!isDeployed);
            }
        }

        private static Transform FindChild(Transform root, string childName)
        {
            if (childName.Length == 0)
            {
                return null;
            }

            foreach (Transform child in root.GetComponentsInChildren<Transform>(true))
            {
                if (child.name == childName)
                {
                    return child;
                }
            }

            return null;
        }
    }
}
