/*
 * Wraps one store item record together with its group and brand records, which are looked up by id
 * when the object is built, and derives store values from them: asset and icon paths, dependency
 * lists, currency type, store-window checks and bounding-box fit. SetAnotherVersion swaps the
 * group's version and RevertVersion restores the value captured at construction. Both
 * UpdateBoundingBoxPassCheck overloads cache their result in fitsInsideBoundingBox, which starts
 * true.
 */
using com.dalvalin.space;
using System;
using System.Collections.Generic;
using UnityEngine;

public class FurnitureData
{
	public enum ContentType { Launch = 0, NewArrival = 1, NUF = 2, SavedPrize = 3 };

    private const long kSevenDays = 7 * 24 * 60 * 60;

    public int id;
    public int groupID;
    public string directoryName;

    public string displayName
    {
        get { return mItem.name; }
    }

    public string buyItemURL
    {
        get { return mItem.buy_url; }
    }

    public string brandURL
    {
        get { return mBrand.url; }
    }

    public int version
    {
        get { return mGroup.version_i; }
        // Writes into mGroup's version_i, the same field that IDVersionKey reads.
        set { mGroup.version_i = value; }
    }

    public int requiredLevel
    {
        get { return mItem.required_level; }
    }

    public string IDVersionKey
    {
        get
        {
            // Joins the item id and the current group version, so item 42 at version 3 gives
            // "42_3"; the key changes whenever the version is swapped or reverted.
            return mItem.id + "_" + mGroup.version_i;
        }
    }

    public string fileName
    {
        get { return mItem.src_file_name + "empty"; }
    }

    public string brandName
    {
        get { return mBrand.name; }
    }


    private ItemData mItem;
    private ItemGroupData mGroup;
    private BrandData mBrand;

    public int costAmount
    {
        get { return mItem.cost_amount_i; }
        set { mItem.cost_amount_i = value; }
    }
    public int costType
    {
        // A null or empty cost_type counts as Stars; otherwise the text must exactly name a
        // CurrencyCode member, since Enum.Parse throws ArgumentException for unknown names.
        get { return string.IsNullOrEmpty( mItem.cost_type ) ? (int) CurrencyCode.Stars : (int) Enum.Parse( typeof( CurrencyCode ), mItem.cost_type ); }
    }

    public int originalVersion;

    public DateTime storeStartDate;
    public DateTime storeEndDate;

    public String contentStatus { get; private set; }

    public ContentType contentType;

    public long colorMask;
    public long materialMask;
    public long styleMask;
    public long patternMask;

    public int brandID;
    public long categoryMask;

    private bool hasCollisionSurface;
    private Vector3 collisionSurface;

    public bool outOfStock
    {
        // An item counts as out of stock whenever its texture data is null.
        get { return mItem.tex_data == null; }
    }

    public long storeStartTime
    {
        get { return mItem.store_start_date; }
    }

    public long storeEndTime
    {
        get { return mItem.store_end_date; }
    }

    public string category
    {
        get { return mGroup.category; }
    }

    private FilterGroup _boundingBoxGroup;
    private FilterGroup boundingBoxGroup
    {
        get
        {
            // Fetched from ItemManager on first use and cached; a null result is fetched again on
            // the next access.
            if ( _boundingBoxGroup == null )
            {
                _boundingBoxGroup = ItemManager.GetFilterGroup( "FitsInsideBoundingBox" );
            }

            return _boundingBoxGroup;
        }

        set { _boundingBoxGroup = value; }
    }
    public Vector3 bounds;
    public string[] materials = new string[0];
    public string[] colors = new string[0];
    public bool fitsInsideBoundingBox = true;

    public void SetCollisionSurface( Vector3 surface )
    {
        hasCollisionSurface = true;
        collisionSurface = surface;
        // Height is forced to positive infinity, so only the x and z of the given surface are
        // kept.
        collisionSurface.y = float.PositiveInfinity;
    }

    public Vector3 GetCollisionSurface()
    {
        if ( hasCollisionSurface )
        {
            return collisionSurface;
        }

        // Without an explicit surface, the x and z come from bounds, again with unlimited height.
        return new Vector3( bounds.x, float.PositiveInfinity, bounds.z );
    }

    public static String[] SpecialCategory = new String []{
        "floor_decor.rug"
    };

    public FurnitureData( ItemData newItem )
    {
        id = newItem.id;
        mItem = newItem;

        contentType = stringToContentType( mItem.content_type );

        groupID = mItem.item_group_id;
        // The item's group must already be in Engine.GameData, and so must the group's brand,
        // since both are looked up by id.
        mGroup = Engine.GameData.itemGroupDict[mItem.item_group_id];

        brandID = mGroup.brand_id;
        mBrand = Engine.GameData.brandDict[mGroup.brand_id];

        bounds = mGroup.dim_wdh;

        // Captured before any version swap so RevertVersion can restore it.
        originalVersion = version;
        // A missing status becomes "-", and interning makes equal status strings share one
        // instance.
        contentStatus = string.Intern( mItem.content_status ?? "-" );

        storeStartDate = CSTime.ToDateTime( mItem.store_start_date );
        storeEndDate = CSTime.ToDateTime( mItem.store_end_date );
    }

    public String GetIconString( int texSize )
    {
        char delim = '/';
        // Builds "images/items/" + thumbnail path + thumbnail name + a size suffix such as
        // "_s0256" + ".png"; a null suffix adds nothing to the string.
        return "images" + delim + "items" + delim + mItem.GetThumbnailPath( mGroup ) + mItem.GetThumbnailName( mGroup ) + GetImageSizeString( texSize ) + ".png";
    }

    private string GetImageSizeString( int texSize )
    {
        string imageSizeString = null;

        int[] sizes = Constants.ITEM_THUMBNAIL_SIZES;

        // Picks the first listed size strictly greater than texSize, padded to four digits: with
        // sizes {64, 128, 256}, a texSize of 128 gives "_s0256", while a texSize of 256 finds
        // nothing, logs an error and returns null.
        for ( int i = 0; i < sizes.Length; ++i )
        {
            if ( i == sizes.Length || sizes[i] > texSize )
            {
                imageSizeString = "_s" + sizes[i].ToString( "0000" );
                break;
            }
        }

        if ( string.IsNullOrEmpty( imageSizeString ) )
        {
            Debug.LogError( "image size exceeds known size cap" );
        }

        return imageSizeString;
    }

    public String[] GetDependencies()
    {
        // The device's downsample amount is lowered by one for special categories, and each
        // dependency name is then prefixed with the group's folder name.
        String[] deps = mItem.GetDependencies( mGroup, Engine.device.GetItemTextureDownsampleAmount() + DownSampleSpecialCategory() ).ToArray();
        String folderName = mGroup.GetFolderName();
        for ( int i = 0; i < deps.Length; ++i )
        {
            deps[i] = folderName + deps[i];
        }

        return deps;
    }

    private int DownSampleSpecialCategory()
    {
        // Only categories listed in SpecialCategory, which holds just "floor_decor.rug", return
        // -1.
        for ( int i = 0; i < SpecialCategory.Length; ++i )
        {
            if ( category == SpecialCategory[i] )
            {
                return -1;
            }
        }
        return 0;
    }

    public String GetAssetBundleName()
    {
        return mGroup.GetFolderName() + mGroup.GetAssetBundleName();
    }

    public string GetAssetName()
    {
        return mItem.GetAssetName( mGroup );
    }

    public List<string> GetTextureToMaterialMap( string customTexData )
    {
        return mItem.GetTextureToMaterialMap( customTexData );
    }

    public bool StartInStore()
    {
        DateTime currentDateTime = CSTime.ToDateTime( CSTime.Now );
        // Compares calendar dates only, so an item starting later today already counts as in
        // store; a zero start date passes only when Engine.FilterItems is false.
        return ( mItem.store_start_date != 0 || !Engine.FilterItems ) 
               && storeStartDate.Date <= currentDateTime.Date;
    }

    public bool IsNewItem()
    {
        DateTime date = CSTime.ToDateTime( CSTime.Now );

        // True from the start date until seven days after it, and also for any start date still in
        // the future.
        return storeStartDate.AddDays( 7 ) > date;
    }

    public bool UpdateBoundingBoxPassCheck( Vector3 boundingBox, Func<Vector3, FurnitureData, bool> fitsFunction )
    {
        fitsInsideBoundingBox = fitsFunction( boundingBox, this );
        return fitsInsideBoundingBox;
    }

    public bool UpdateBoundingBoxPassCheck( Vector3 boundingBox )
    {
        // The cached group must be a FilterGroupVector3.
        fitsInsideBoundingBox = (boundingBoxGroup as FilterGroupVector3).ItemsMatch( boundingBox, this );
        return fitsInsideBoundingBox;
    }

    public void SetAnotherVersion( int newVersion )
    {
        // Zero or negative versions are ignored and leave the current version in place.
        if ( newVersion > 0 )
        {
            version = newVersion;
        }
    }

    public void RevertVersion()
    {
        version = originalVersion;
    }

    static ContentType stringToContentType( string contentString )
    {
        // Null or empty text maps to Launch, and so does any unrecognized text after an error is
        // logged; matching is exact and case-sensitive.
        if ( string.IsNullOrEmpty( contentString ) )
        {
            return ContentType.Launch;
        }

        switch ( contentString )
        {
            case "Launch":
                {
                    return ContentType.Launch;
                }
            case "New Arrival":
                {
                    return ContentType.NewArrival;
                }
            case "NUF":
                {
                    return ContentType.NUF;
                }
            case "Saved Prize":
                {
                    return ContentType.SavedPrize;
                }
            default:
                {
                    Debug.LogError( "Unrecognized content type." );
                    return ContentType.Launch;
                }
        }
    }
}
