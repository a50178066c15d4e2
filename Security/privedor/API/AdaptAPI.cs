/*
 * Maps a dictionary of named arguments onto the parameters of PRIDEVIOUnion.Synth_CertContain and
 * invokes it, after the constructor has set this object as the reflection target.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using Pridevio.BLL;
using Pridevio.Entities;

namespace PriveDor.API
{
    /// <summary>
    /// 制证适配接口：按名称反射调用，须先以 Api.license 取得调用许可
    /// </summary>
    class AdaptAPI : ZalneLio.API.Api
    {
        public AdaptAPI()
        {
            this.classType = this.GetType();
            this.classInstance = this;
            CheckInvoked(license);
        }

        /// <summary>
        /// 一次完成口令、授权、印章、证书的写入（PRIDEVIOUnion.Synth_CertContain），参数同名
        /// </summary>
        internal UtcResult SynthManager(Dictionary<string, object> par)
        {
            MethodInfo synth = typeof(PRIDEVIOUnion).GetMethod("Synth_CertContain");
            // Each parameter takes the same-named entry, converted through JToken to the
            // parameter's type; a missing or null entry falls back to the declared default, else
            // null.
            object[] args = synth.GetParameters().Select(p => par.ContainsKey(p.Name) && par[p.Name] != null
                ? JToken.FromObject(par[p.Name]).ToObject(p.ParameterType)
                : p.HasDefaultValue ? p.DefaultValue : null).ToArray();
            // A new PRIDEVIOUnion is created for every call.
            return (UtcResult)synth.Invoke(new PRIDEVIOUnion(), args);
        }
    }
}
