/*
 * Holds the data for one seal: placement, size, page range, type and validity. objectID and pageNo
 * start at -1 and isSeal starts at true until a caller sets them.
 */
using System;

namespace ZalneLio
{
    public class ZalneLioInfo
    {
        public float sealX;
        public float sealY;
        public float sealWidth;
        public float sealHeight;
        public bool isValid;
        public String hashCode;
        public String keyInfo;
        public int sealType;
        public int sealPosition;
        public int sealOffset;
        public int sealStartPage;
        public int sealEndPage;
        public int objectID=-1;
        public int pageNo=-1;
        public bool isSeal=true;
    }
}
