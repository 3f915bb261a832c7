/*
 * Static LINQ helpers that search the direct children of a GameObject for components, because
 * enumerating a Transform yields only its immediate children. The name-based lookups return what
 * the first child with an exactly equal name holds: on the child itself, or on the child or its
 * descendants for the InChildren variants. They return null when no child qualifies. The sorted
 * lookups gather every qualifying child, order the children by name and keep at most _num results.
 */
using UnityEngine;

using System;
using System.Linq;

/**
 * コンポーネント取得用ユーティリティークラス.
 */
public class ComponentGetter
{
    // コンストラクタ.
    public ComponentGetter ()
    {
    }
    
    /**
     * 指定したオブジェクトの直下にある名前'_obj_name'のコンポーネント'T'を返します.
     */
    public static T GetComponentAtName<T> (GameObject _parent_obj, string _obj_name) where T : Component
    {//System.Linq используется.
        // A child with the right name but without T is filtered out, so a later child with the
        // same name that does hold T can still be returned.
        return (_parent_obj.transform.
                Cast<Transform> ().
                Where (_t => (_t.name == _obj_name && _t.GetComponent<T>() != null)).
                Select (_t => _t.GetComponent<T>())).
                    FirstOrDefault();
    }

    /**
     * 指定したオブジェクトの直下の子供で指定した名前'_obj_name'のが持つ一つ目のコンポーネント'T'を返します.
     */
    public static T GetComponentInChildrenAtName<T> (GameObject _parent_obj, string _obj_name) where T : Component
    {//System.Linq используется.
        return (_parent_obj.transform.
                Cast<Transform> ().
                Where (_t => (_t.name == _obj_name && _t.GetComponentInChildren<T>() != null)).
                Select (_t => _t.GetComponentInChildren<T>())).
                    FirstOrDefault();
    }
    
    /**
     * 指定したオブジェクトの直下の子供で指定した名前'_obj_name'のが持つコンポーネント'T[]配列'を返します.
     */
    public static T[] GetComponentsInChildrenAtName<T> (GameObject _parent_obj, string _obj_name) where T : Component
    {//System.Linq используется.
        // FirstOrDefault yields the array found for the first child whose name matches, or null
        // when no direct child passes the filter.
        return (_parent_obj.transform.
                Cast<Transform> ().
                Where (_t => (_t.name == _obj_name && _t.GetComponentsInChildren<T>() != null)).
                Select (_t => _t.GetComponentsInChildren<T>())).
                    FirstOrDefault();
    }
    
    /**
     * 指定したオブジェクトの直下の子供が持つ要素数'_num'のコンポーネント'T[]'を整列して返します.
     * '_num'の指定が大きい場合、現在ある数の要素数を整列した上で返します.
     * '_contains'を指定した場合、整列する子の指定を検索して行います.
     */
    public static T[] GetComponentsSorted<T> (GameObject _parent_obj, int _num, string _contains = null) where T : Component
    {
    // A null or empty _contains turns the name filter off, so every child holding T is kept.
    bool use_contains = !string.IsNullOrEmpty (_contains);
    // Names are compared as strings, so children named Item10 and Item2 come out as Item10 then
    // Item2. Take then keeps the first _num and returns fewer when fewer children qualify.
    return (_parent_obj.transform.
            Cast<Transform> ().
            Where (_t => (_t.GetComponent<T>() != null) && (use_contains ? _t.name.Contains(_contains) : true)).
            OrderBy (_t => _t.name).
            Select (_t => _t.GetComponent<T>())).
                Take (_num).
                    ToArray ();
    }
    
    /**
     * 指定したオブジェクトの子供以下が持つ要素数'_num'のコンポーネント'T[]'を整列して返します.
     * '_num'の指定が大きい場合、現在ある数の要素数を整列した上で返します.
     * '_contains'を指定した場合、整列する子の指定を検索して行います.
     */
    public static T[] GetComponentsSortedInChildren<T> (GameObject _parent_obj, int _num, string _contains = null) where T : Component
    {
    // Works like GetComponentsSorted, except a child qualifies when it or a descendant holds T,
    // and the first such component found for each child is returned.
    bool use_contains = !string.IsNullOrEmpty (_contains);
    return (_parent_obj.transform.
            Cast<Transform> ().
            Where (_t => (_t.GetComponentInChildren<T>() != null) && (use_contains ? _t.name.Contains(_contains) : true)).
            OrderBy (_t => _t.name).
            Select (_t => _t.GetComponentInChildren<T>())).
                Take (_num).
                    ToArray ();
    }
}
