// Stands in for MvvmCross's view lookup and view contracts (MvvmCross.Views): which view type shows which view model type.
using System;
using System.Collections.Generic;
using System.Linq;
using MvvmCross.ViewModels;
using Newtonsoft.Json;

namespace MvvmCross.Views
{
    /// <summary>
    /// A screen (activity or fragment) that shows a view model.
    /// </summary>
    public interface IMvxView
    {
        object DataContext { get; set; }

        IMvxViewModel ViewModel { get; set; }
    }

    /// <summary>
    /// View model type to view type. The setup fills it in InitializeViewLookup and registers it;
    /// the presenter asks it for the view of each request.
    /// </summary>
    public interface IMvxViewsContainer
    {
        IReadOnlyDictionary<Type, Type> Lookup { get; }

        /// <summary>
        /// Adds or replaces the entry for the view model type.
        /// </summary>
        void Add(Type viewModelType, Type viewType);

        /// <summary>
        /// The view type for the view model type; throws when there is none.
        /// </summary>
        Type GetViewType(Type viewModelType);
    }

    public class MvxViewsContainer : IMvxViewsContainer
    {
        private readonly Dictionary<Type, Type> lookup = new Dictionary<Type, Type>();

        public IReadOnlyDictionary<Type, Type> Lookup => this.lookup;

        public void Add(Type viewModelType, Type viewType)
        {
            this.lookup[viewModelType] = viewType;
        }

        public Type GetViewType(Type viewModelType)
        {
            if (viewModelType != null && this.lookup.TryGetValue(viewModelType, out var viewType))
            {
                return viewType;
            }

            throw new InvalidOperationException($"No view is known for view model {viewModelType?.FullName}.");
        }
    }

    public interface IMvxTextSerializer
    {
        string SerializeObject(object toSerialise);
    }

    /// <summary>
    /// Turns a navigation request into text a view can keep (a fragment's arguments) to find its
    /// view model again.
    /// </summary>
    public interface IMvxNavigationSerializer
    {
        IMvxTextSerializer Serializer { get; }
    }

    /// <summary>
    /// JSON; a view model request is written as its view model type name and presentation values
    /// (the view model instance it may carry is not written).
    /// </summary>
    public class MvxNavigationSerializer : IMvxNavigationSerializer, IMvxTextSerializer
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            Converters = { new RequestConverter() }
        };

        public IMvxTextSerializer Serializer => this;

        public string SerializeObject(object toSerialise)
        {
            return JsonConvert.SerializeObject(toSerialise, Settings);
        }

        private sealed class RequestConverter : JsonConverter<MvxViewModelRequest>
        {
            public override bool CanRead => false;

            public override void WriteJson(JsonWriter writer, MvxViewModelRequest value, JsonSerializer serializer)
            {
                serializer.Serialize(writer, new
                {
                    ViewModelType = value.ViewModelType?.AssemblyQualifiedName,
                    PresentationValues = value.PresentationValues?.ToDictionary(pair => pair.Key, pair => pair.Value)
                });
            }

            public override MvxViewModelRequest ReadJson(JsonReader reader, Type objectType, MvxViewModelRequest existingValue, bool hasExistingValue, JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }
        }
    }
}
