/*
 * Re-raises property changes of other INotifyPropertyChanged objects as its own, where each chain
 * maps a property name on a target to a property name on this object. The dictionary holds, per
 * target, one event subscription and the list of chains on it. ChainProperty subscribes on the
 * first chain for a target, UnchainProperty unsubscribes when the last one is removed, and Dispose
 * drops every subscription at once. The dictionary is created lazily and is null again after
 * Dispose, so chaining after Dispose starts afresh.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Ralsanex.Olx.Core
{
    public abstract class ChainNotifierObject : NotifierObject, IDisposable
    {
        private Dictionary<INotifyPropertyChanged, List<ChainInfo>> chainInfos;

        public virtual void Dispose()
        {
            if (chainInfos == null)
            {
                return;
            }

            foreach (var i in chainInfos)
            {
                i.Key.PropertyChanged -= TargetOnPropertyChanged;
            }
            chainInfos.Clear();
            chainInfos = null;
        }

        public void ChainProperty(INotifyPropertyChanged target, string targetProperty, string sourceProperty)
        {
            if (chainInfos == null)
            {
                chainInfos = new Dictionary<INotifyPropertyChanged, List<ChainInfo>>();
            }
            if (chainInfos.TryGetValue(target, out var infos) == false)
            {
                infos = new List<ChainInfo>();
                chainInfos[target] = infos;
                target.PropertyChanged += TargetOnPropertyChanged;
            }
            var ci = new ChainInfo { TargetProperty = targetProperty, SourceProperty = sourceProperty };
            // Chaining the same target property twice adds two entries, and both raise their
            // source property when it changes.
            infos.Add(ci);
            // Raised at once, so listeners on SourceProperty refresh without waiting for the
            // target to change.
            OnPropertyChanged(ci.SourceProperty);
        }

        public void UnchainProperty(INotifyPropertyChanged target, string targetProperty)
        {
            var info = GetInfo(target, targetProperty, out var infos);
            if (info == null)
            {
                return;
            }

            // Removes only the first entry matching targetProperty; a duplicate chain stays in
            // place.
            infos.Remove(info);
            if (infos.Count == 0)
            {
                target.PropertyChanged -= TargetOnPropertyChanged;
                chainInfos.Remove(target);
            }
        }

        private List<ChainInfo> GetInfos(INotifyPropertyChanged target, string targetProperty)
        {
            if (chainInfos == null || chainInfos.TryGetValue(target, out var infos) == false)
            {
                return null;
            }
            return infos;
        }

        private ChainInfo GetInfo(INotifyPropertyChanged target, string targetProperty, out List<ChainInfo> infos)
        {
            infos = null;
            if (chainInfos == null || chainInfos.TryGetValue(target, out infos) == false)
            {
                return null;
            }
            return infos.FirstOrDefault(x => x.TargetProperty == targetProperty);
        }

        private void TargetOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var infos = GetInfos((INotifyPropertyChanged) sender, e.PropertyName);
            if (infos == null)
            {
                return;
            }

            foreach (var info in infos)
            {
                // One target change fans out to every source property chained to it, e.g. target
                // "Value" chained to both "Text" and "Display" raises both.
                if (info.TargetProperty.Equals(e.PropertyName))
                {
                    OnPropertyChanged(info.SourceProperty);
                }
            }
        }

        private class ChainInfo
        {
            public string TargetProperty { get; set; }
            public string SourceProperty { get; set; }
        }
    }
}
