/*
 * Bindable wrapper around an ImageMemoryRecord. It copies the record's fields once at
 * construction, and after that each property raises change notification through SetProperty. Image
 * and IsMarkedForDeletion start empty and are filled in later by the handler. Equality and the
 * hash code depend on Id alone.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Tallavel.Access.DomainLogic.ComponentModel;
using Tallavel.Access.WebSocketModule.Services.ImageMemoryService;

namespace Tallavel.Access.DomainLogic.Handler.ImageMemoryHandler
{
   public class ImageMemoryViewModel : PropertyChangedImplementation, IEquatable<ImageMemoryViewModel>
   {
      public Guid Id
      {
         get => id_;
         set => SetProperty( ref id_, value );
      }
      public string DisplayName
      {
         get => displayName_;
         set => SetProperty( ref displayName_, value );
      }
      public DateTime TimeStamp
      {
         get => timeStamp_;
         set => SetProperty( ref timeStamp_, value );
      }
      public string CameraEntityId
      {
         get => cameraEntityId_;
         set => SetProperty( ref cameraEntityId_, value );
      }
      public byte[] Image
      {
         get => image_;
         set => SetProperty( ref image_, value );
      }
      public bool IsMarkedForDeletion
      {
         get => isMarkedForDeletion_;
         set => SetProperty( ref isMarkedForDeletion_, value );
      }
      public string FileName
      {
         get => fileName_;
         set => SetProperty( ref fileName_, value );
      }

      /// <summary>
      /// The record is not kept, so later changes to it are not reflected. RemoteEntityId becomes
      /// CameraEntityId, and Image stays null until a download loads it.
      /// </summary>
      public ImageMemoryViewModel( ImageMemoryRecord wrappedImageMemoryRecord )
      {
         id_ = wrappedImageMemoryRecord.Id;
         displayName_ = wrappedImageMemoryRecord.DisplayName;
         timeStamp_ = wrappedImageMemoryRecord.TimeStamp;
         cameraEntityId_ = wrappedImageMemoryRecord.RemoteEntityId;
         fileName_ = wrappedImageMemoryRecord.FileName;

         isMarkedForDeletion_ = false;
         image_ = null;
      }

      /// <summary>
      /// Two different instances with the same Id count as equal. This lets list removal by Equals
      /// find an entry built from a fresh record.
      /// </summary>
      public bool Equals( ImageMemoryViewModel other )
      {
         if ( other == null )
         {
            return false;
         }

         if ( !ReferenceEquals( this, other ) )
         {
            return Id.Equals( other.Id );
         }

         return true;
      }

      public override bool Equals( object obj )
      {
         if ( obj == null )
         {
            return false;
         }

         if ( ReferenceEquals( this, obj ) )
         {
            return true;
         }

         // The exact type must match here, so an instance of a derived type is never equal through
         // this overload, though the typed Equals would compare ids.
         return obj.GetType() == GetType() && Equals( (ImageMemoryViewModel)obj );
      }

      [SuppressMessage("Usage", "RCS1085:Use auto-implemented property.")]
      public override int GetHashCode() => Id.GetHashCode();

      private byte[] image_;
      private Guid id_;
      private string displayName_;
      private DateTime timeStamp_;
      private string cameraEntityId_;
      private bool isMarkedForDeletion_;
      private string fileName_;
   }
}
