using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace Ixrolor.Dialog
{
    /// <summary>
    /// Who speaks a message: names, face sprites, and provider-specific parameters per face.
    /// </summary>
    public interface ISpeakerInfo
    {
        string Name { get; }
        string DisplayName { get; }
        IEnumerable<string> Faces { get; }

        /// <summary>
        /// Null when the speaker has no sprite for face.
        /// </summary>
        Task<Sprite> GetFaceSpriteAsync(string face, CancellationToken cancellationToken);

        /// <summary>
        /// default when the speaker does not know the parameter.
        /// </summary>
        T GetCustomParam<T>(string name, string face);
    }
}
