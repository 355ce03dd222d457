select 1 as iItemType, S.iSubItemId as iItemInternalKey, 0 as iRoomId, S.iItemId, S.sName as sDesc, ifnull(B.sBarcode, '') as sBarcode, ifnull(B.sBarcode2, '') as sBarcode2, ifnull(B.sProfitCenter, '') as sProfitCenter
from SubItems S inner join Items I on I.iItemId = S.iItemId
left join ItemBarcodes B on B.iItemId = S.iItemId and B.sItemInternalCode = '1-' || S.iSubItemId and B.iSalesSegment = @iSalesSegment
where I.iInvoiceItemId = @iInvoiceItemId
order by S.iItemId, S.iSubItemId
~
select 2 as iItemType, E.iExtraId as iItemInternalKey, 0 as iRoomId, E.iItemId, E.sDesc, ifnull(B.sBarcode, '') as sBarcode, ifnull(B.sBarcode2, '') as sBarcode2, ifnull(B.sProfitCenter, '') as sProfitCenter
from Extras E inner join Items I on I.iItemId = E.iItemId
left join ItemBarcodes B on B.iItemId = E.iItemId and B.sItemInternalCode = '2-' || E.iExtraId and B.iSalesSegment = @iSalesSegment
where I.iInvoiceItemId = @iInvoiceItemId
order by E.iItemId, E.iExtraId
~
select 10 as iItemType, D.iDepartmentId as iItemInternalKey, 0 as iRoomId, D.iItemId, D.sDesc, ifnull(B.sBarcode, '') as sBarcode, ifnull(B.sBarcode2, '') as sBarcode2, ifnull(B.sProfitCenter, '') as sProfitCenter
from Departments D inner join Items I on I.iItemId = D.iItemId
left join ItemBarcodes B on B.iItemId = D.iItemId and B.sItemInternalCode = '10-' || D.iDepartmentId and B.iSalesSegment = @iSalesSegment
where I.iInvoiceItemId = @iInvoiceItemId
order by D.iItemId, D.iDepartmentId
~
select 20 as iItemType, T.iStatusId as iItemInternalKey, 0 as iRoomId, T.iItemId, T.sDesc, ifnull(B.sBarcode, '') as sBarcode, ifnull(B.sBarcode2, '') as sBarcode2, ifnull(B.sProfitCenter, '') as sProfitCenter
from tblStatus T inner join Items I on I.iItemId = T.iItemId
left join ItemBarcodes B on B.iItemId = T.iItemId and B.sItemInternalCode = '20-' || T.iStatusId and B.iSalesSegment = @iSalesSegment
where T.sTblName = 'SalesSegment' and I.iInvoiceItemId = @iInvoiceItemId
order by T.iItemId, T.iStatusId
